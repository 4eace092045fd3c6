/*
 * Entry point: Velopack's startup hook runs before the WPF App is created, initialized and run.
 */
using System;
using Velopack;

namespace Depo_ve_Üretim_Takip
{
    public class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            VelopackApp.Build().Run();
            var app = new App();
            app.InitializeComponent();
            app.Run();
        }
    }
}

/*
 * Picks the first window at startup. It loads the saved settings and, if no key is stored, shows
 * the license screen. Otherwise it asks the server to validate the key together with this
 * machine's hardware id. A valid answer stores the company id and name and opens login. Any other
 * answer, including a connection failure, reopens the license screen with a message.
 */
using System.Windows;
using Depo_ve_Üretim_Takip.Models;
using Depo_ve_Üretim_Takip.Services;
using Depo_ve_Üretim_Takip.Views.Auth;

namespace Depo_ve_Üretim_Takip
{
    public partial class App : Application
    {
        // Lisans kontrolü: kayıtlı anahtar yoksa ya da reddedilirse lisans ekranı, geçerliyse giriş ekranı
        private async void Application_Startup(object sender, StartupEventArgs e)
        {
            GlobalSettings.Load();

            if (string.IsNullOrEmpty(GlobalSettings.LicenseKey))
            {
                new LicenseWindow().Show();
                return;
            }

            var result = await ApiService.ExecuteAsync<LicenseValidationResult>(new ApiRequest
            {
                Action = "validateLicense",
                Data = new { licenseKey = GlobalSettings.LicenseKey, hwid = HardwareId.Get() }
            });

            if (result?.Success == true && result.Data?.IsValid == true)
            {
                GlobalSettings.CurrentCompanyId = result.Data.CompanyId;
                GlobalSettings.CurrentCompanyName = result.Data.CompanyName ?? "";
                new LoginWindow().Show();
            }
            else
            {
                var licenseWindow = new LicenseWindow();
                licenseWindow.Show();
                // The server's license-specific message is preferred over the envelope message,
                // which carries connection errors.
                licenseWindow.ShowInvalidLicenseMessage(result?.Data?.Message ?? result?.Message ?? "Lisans doğrulanamadı.");
            }
        }
    }
}

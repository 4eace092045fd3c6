using System;

namespace Depo_ve_Üretim_Takip.Models
{
    public class License
    {
        public string LicenseKey { get; set; } = "";
        public string Hwid { get; set; } = "";
        public bool IsActive { get; set; }
        public DateTime? ExpiryDate { get; set; }
    }
}

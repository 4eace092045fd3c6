namespace Depo_ve_Üretim_Takip.Models
{
    public class LicenseValidationResult
    {
        public bool IsValid { get; set; }
        public int CompanyId { get; set; }
        public string? CompanyName { get; set; }
        public string? Message { get; set; }
    }
}

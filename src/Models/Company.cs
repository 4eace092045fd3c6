namespace Depo_ve_Üretim_Takip.Models
{
    public class Company
    {
        public string Name { get; set; } = "";
        public string TaxNumber { get; set; } = "";
        public string Email { get; set; } = "";
        public string Phone { get; set; } = "";
    }
}

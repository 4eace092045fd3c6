namespace Depo_ve_Üretim_Takip.Models
{
    public class User
    {
        public int Id { get; set; }
        public int CompanyId { get; set; }
        public string FullName { get; set; } = "";
        public string Username { get; set; } = "";
        public string PasswordHash { get; set; } = "";
        public string Role { get; set; } = "";
        public string PagePermissions { get; set; } = "";
        public string AndroidPermissions { get; set; } = "";
        public bool IsActive { get; set; }
    }
}

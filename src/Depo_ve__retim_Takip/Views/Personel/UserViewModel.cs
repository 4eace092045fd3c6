using Depo_ve_Üretim_Takip.Models;

namespace Depo_ve_Üretim_Takip.Views.Personel
{
    public class UserViewModel : User
    {
        public string StatusText => IsActive ? "Aktif" : "Pasif";
    }
}

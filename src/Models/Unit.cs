namespace Depo_ve_Üretim_Takip.Models
{
    public class Unit
    {
        public int Id { get; set; }
        public string Name { get; set; } = "";
        public string CategoryType { get; set; } = "";
    }
}

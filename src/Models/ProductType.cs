namespace Depo_ve_Üretim_Takip.Models
{
    public class ProductType
    {
        public int Id { get; set; }
        public string Name { get; set; } = "";
        public string CategoryType { get; set; } = "";
    }
}

namespace Depo_ve_Üretim_Takip.Models
{
    public class ProductDependency
    {
        public int MaterialProductId { get; set; }
        public decimal ConsumedQuantity { get; set; }

        // Frontend'de join ile eşleştirilecek
        public string MaterialProductName { get; set; } = "";
    }
}

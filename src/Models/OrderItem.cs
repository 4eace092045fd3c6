namespace Depo_ve_Üretim_Takip.Models
{
    public class OrderItem
    {
        public int Id { get; set; }
        public int ProductId { get; set; }
        public decimal Quantity { get; set; }
        public decimal ScannedQuantity { get; set; }

        // Frontend'de join ile eşleştirilecek
        public string ProductCode { get; set; } = "";
        public string ProductName { get; set; } = "";
    }
}

namespace Depo_ve_Üretim_Takip.Models
{
    public class WarehouseSlot
    {
        public int Id { get; set; }
        public int WarehouseId { get; set; }
        /// <summary>
        /// Numbered within its warehouse, separate from Id.
        /// </summary>
        public int SlotNumber { get; set; }
        /// <summary>
        /// Null when no product is placed in the slot.
        /// </summary>
        public int? ProductId { get; set; }
        public decimal Quantity { get; set; }
        public bool IsFull { get; set; }

        // Bu bir DB alanı değil — UI seçimi için client-side state
        public bool IsSelected { get; set; }

        // JOIN ile dolacak
        public string WarehouseName { get; set; } = "";
        public string ProductName { get; set; } = "";
    }
}

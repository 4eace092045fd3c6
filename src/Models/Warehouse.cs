/*
 * Warehouse with an optional product and storage type, a slot capacity, a used-slot count, and
 * display names filled on the client.
 */
namespace Depo_ve_Üretim_Takip.Models
{
    public class Warehouse
    {
        public int Id { get; set; }
        public int? ProductId { get; set; }
        public int? StorageTypeId { get; set; }
        public string Name { get; set; } = "";
        public int SlotCount { get; set; }
        public int UsedSlots { get; set; }

        // JOIN ile dolacak
        public string ProductName { get; set; } = "";
        public string StorageTypeName { get; set; } = "";
    }
}

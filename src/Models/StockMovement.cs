/*
 * One stock quantity change for a product, optionally tied to a warehouse and slot, with a
 * timestamp, an optional user and display fields filled on the client.
 */
using System;

namespace Depo_ve_Üretim_Takip.Models
{
    public class StockMovement
    {
        public int Id { get; set; }
        public int CompanyId { get; set; }
        public int? WarehouseId { get; set; }
        public int? SlotId { get; set; }
        public int ProductId { get; set; }
        public decimal Quantity { get; set; }
        public int? UserId { get; set; }
        public DateTime MovementDate { get; set; }

        // Frontend'de join ile eşleştirilecek
        public string WarehouseName { get; set; } = "";
        public string ProductName { get; set; } = "";
        /// <summary>
        /// Defaults to IN when the type is not set.
        /// </summary>
        public string MovementType { get; set; } = "IN";
        public string UserName { get; set; } = "";
        public string Description { get; set; } = "";
    }
}

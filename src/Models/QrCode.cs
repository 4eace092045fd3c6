/*
 * A QR label tied to a product and quantity and optionally placed in a warehouse slot, tracking
 * its status, its creation and last update, and who acted on it last.
 */
using System;

namespace Depo_ve_Üretim_Takip.Models
{
    public class QrCode
    {
        public int Id { get; set; }
        public int CompanyId { get; set; }
        public int ProductId { get; set; }
        public string QrData { get; set; } = "";
        public decimal Quantity { get; set; }
        public int? UserId { get; set; }
        public int? WarehouseSlotId { get; set; }
        /// <summary>
        /// New instances start with this status string rather than an empty one.
        /// </summary>
        public string Status { get; set; } = "Boşta";
        public DateTime CreatedAt { get; set; }
        public DateTime? UpdatedAt { get; set; }
        public int? LastActionUserId { get; set; }

        // Frontend'de join ile dolacak
        public string ProductName { get; set; } = "";
        public string UserName { get; set; } = "";
        public string WarehouseSlotName { get; set; } = "";
        public string LastActionUserName { get; set; } = "";
        public string LastAction { get; set; } = "";
    }
}

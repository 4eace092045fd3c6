/*
 * One production entry: how much of a product was made, when, and by which optional user, with
 * display names filled in on the client.
 */
using System;

namespace Depo_ve_Üretim_Takip.Models
{
    public class ProductionRecord
    {
        public int Id { get; set; }
        public int CompanyId { get; set; }
        public int ProductId { get; set; }
        public decimal ProducedQuantity { get; set; }
        public DateTime ProductionDate { get; set; }
        public int? UserId { get; set; }

        // Frontend'de join ile eşleştirilecek
        public string ProductName { get; set; } = "";
        public string UserName { get; set; } = "";
    }
}

using System;
using System.Collections.Generic;

namespace Depo_ve_Üretim_Takip.Models
{
    public class Order
    {
        public int Id { get; set; }
        public int CustomerId { get; set; }
        public DateTime OrderDate { get; set; }
        public string Status { get; set; } = "";

        // Frontend'de join ile eşleştirilecek
        public string CustomerName { get; set; } = "";
        public List<OrderItem> Items { get; set; } = new();
    }
}

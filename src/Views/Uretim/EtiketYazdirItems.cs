/*
 * Defines the items used when printing labels. One is a warehouse-slot subclass that builds a
 * readable caption. The other two are classes whose JSON names map a dependency-check reply:
 * whether printing may go ahead, a message, and the materials that fall short.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using System.Windows;
using System.Windows.Controls;
using Depo_ve_Üretim_Takip.Models;
using Depo_ve_Üretim_Takip.Services;

namespace Depo_ve_Üretim_Takip.Views.Uretim
{
    public class SlotDisplayItem : WarehouseSlot
    {
        /// <summary>
        /// An empty ProductName gives a caption such as "Alan 3 (Boş)". Otherwise the product and
        /// its quantity are added, with at most two decimals, so 12.50 becomes "Alan 3 (X — 12.5)".
        /// </summary>
        public string SlotDisplayName => $"Alan {SlotNumber}" + (ProductName != "" ? $" ({ProductName} — {Quantity:0.##})" : " (Boş)");
    }

    public class DependencyShortage
    {
        [JsonPropertyName("material_name")]
        public string MaterialName { get; set; } = "";
        [JsonPropertyName("needed")]
        public decimal Needed { get; set; }
        [JsonPropertyName("available")]
        public decimal Available { get; set; }
        [JsonPropertyName("shortage")]
        public decimal Shortage { get; set; }
    }

    public class CheckDependenciesResult
    {
        [JsonPropertyName("can_print")]
        public bool CanPrint { get; set; }
        [JsonPropertyName("message")]
        public string Message { get; set; } = "";
        [JsonPropertyName("shortages")]
        public List<DependencyShortage> Shortages { get; set; } = new();
    }
}

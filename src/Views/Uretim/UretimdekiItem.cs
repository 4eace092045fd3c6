/*
 * Holds one row of an in-production item read from JSON, with each property mapped by its
 * JsonPropertyName; string fields default to empty, so a missing key leaves them empty rather than
 * null.
 */
using System;
using System.Text.Json.Serialization;
using System.Windows;
using System.Windows.Controls;
using Depo_ve_Üretim_Takip.Models;
using Depo_ve_Üretim_Takip.Services;

namespace Depo_ve_Üretim_Takip.Views.Uretim
{
    public class UretimdekiItem
    {
        [JsonPropertyName("quantity")] public decimal Quantity { get; set; }
        [JsonPropertyName("product_name")] public string ProductName { get; set; } = "";
        [JsonPropertyName("qr_data")] public string QrData { get; set; } = "";
        [JsonPropertyName("warehouse_name")] public string WarehouseName { get; set; } = "";
        /// <summary>
        /// Stays DateTime.MinValue when the key is absent from the JSON.
        /// </summary>
        [JsonPropertyName("taken_at")] public DateTime TakenAt { get; set; }
        [JsonPropertyName("last_action")] public string LastAction { get; set; } = "";
    }
}

/*
 * Holds one product's stock figures for display; TotalQuantity is set on its own, and nothing here
 * adds InStockQuantity and InProductionQuantity to produce it.
 */
using System.Net.Http;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using Depo_ve_Üretim_Takip.Services;

namespace Depo_ve_Üretim_Takip.Views.Stok
{
    public class ProductStockItem
    {
        public string ProductCode { get; set; } = "";
        public string ProductName { get; set; } = "";
        public string ColorName { get; set; } = "";
        public string UnitName { get; set; } = "";
        public decimal InStockQuantity { get; set; }
        public decimal InProductionQuantity { get; set; }
        public decimal TotalQuantity { get; set; }
    }
}

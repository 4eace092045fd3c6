/*
 * Builds a searchable stock table for the current company. It loads products and QR code records
 * from the API and sums the QR quantities of each non-deleted product by status into
 * ProductStockItem rows kept in _allStocks. FilterData then copies the matching rows, sorted by
 * name, into the collection bound to the grid. Each change to the search box reruns only the
 * filter, not the API load.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using System;
using System.Windows;
using Depo_ve_Üretim_Takip.Services;
using Depo_ve_Üretim_Takip.Models;

namespace Depo_ve_Üretim_Takip.Views.Stok
{
    public partial class StokDurumuPage : Page
    {
        /// <summary>
        /// Bound to the grid and refilled in place by FilterData, so the grid shows only the
        /// current matches.
        /// </summary>
        private ObservableCollection<ProductStockItem> _stocks = new ObservableCollection<ProductStockItem>();
        /// <summary>
        /// Full unfiltered result of the last load; FilterData reads from here, so searching never
        /// calls the API.
        /// </summary>
        private List<ProductStockItem> _allStocks = new List<ProductStockItem>();

        public StokDurumuPage()
        {
            InitializeComponent();
            LoadDataAsync();
        }

        /// <summary>
        /// Started from the constructor without awaiting, so errors reach the user only through the
        /// message box in the catch.
        /// </summary>
        private async void LoadDataAsync()
        {
            try
            {
                var productsRes = await ApiService.ExecuteAsync<List<Models.Product>>(new ApiRequest { Action = "getAll", Table = "products", CompanyId = GlobalSettings.CurrentCompanyId });
                // A null response or null Data becomes an empty list, so the grid stays empty
                // instead of the load failing.
                var products = productsRes?.Data ?? new List<Models.Product>();

                var qrCodesRes = await ApiService.ExecuteAsync<List<Models.QrCode>>(new ApiRequest { Action = "getAll", Table = "qr_codes", CompanyId = GlobalSettings.CurrentCompanyId });
                var qrCodes = qrCodesRes?.Data ?? new List<Models.QrCode>();

                // Cleared before rebuilding so that a reload does not duplicate rows.
                _allStocks.Clear();

                foreach (var p in products.Where(x => !x.IsDeleted))
                {
                    // Each product scans every QR code. For example, two codes for the product
                    // with status "Stoğa Eklendi" and quantities 3 and 4 give 7. Codes with any
                    // other status are left out here; "Üretimde" codes are summed on the next
                    // line.
                    decimal depodaki = qrCodes.Where(q => q.ProductId == p.Id && q.Status == "Stoğa Eklendi").Sum(q => q.Quantity);
                    decimal uretimde = qrCodes.Where(q => q.ProductId == p.Id && q.Status == "Üretimde").Sum(q => q.Quantity);

                    _allStocks.Add(new ProductStockItem
                    {
                        ProductCode = p.Code,
                        ProductName = p.Name,
                        ColorName = string.IsNullOrEmpty(p.ColorName) ? "—" : p.ColorName,
                        UnitName = string.IsNullOrEmpty(p.UnitName) ? "—" : p.UnitName,
                        InStockQuantity = depodaki,
                        InProductionQuantity = uretimde,
                        TotalQuantity = depodaki + uretimde
                    });
                }

                FilterData();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Stok verileri yüklenirken hata oluştu: " + ex.Message, "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void FilterData()
        {
            // Trimmed and lower-cased so the match below is a case-insensitive substring test on
            // name or code.
            string search = TxtSearch.Text.Trim().ToLower();

            IEnumerable<ProductStockItem> filtered = _allStocks;
            if (!string.IsNullOrEmpty(search))
            {
                // The query is deferred and runs only when the loop below enumerates it.
                filtered = filtered.Where(s =>
                    s.ProductName.ToLower().Contains(search) ||
                    s.ProductCode.ToLower().Contains(search));
            }

            _stocks.Clear();
            foreach (var item in filtered.OrderBy(s => s.ProductName))
                _stocks.Add(item);
            DgStock.ItemsSource = _stocks;
        }

        private void TxtSearch_TextChanged(object sender, TextChangedEventArgs e) => FilterData();
    }
}

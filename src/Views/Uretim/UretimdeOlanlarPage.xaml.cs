/*
 * Shows items currently in production for the current company, with a text filter and summary
 * cards. LoadDataAsync replaces _allItems with the API result, then ApplyFilter refills the bound
 * _filtered collection and UpdateSummary recomputes the cards. Typing only reruns ApplyFilter on
 * the cached list, and Refresh fetches again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Depo_ve_Üretim_Takip.Services;

namespace Depo_ve_Üretim_Takip.Views.Uretim
{
    public partial class UretimdeOlanlarPage : Page
    {
        /// <summary>
        /// Last full API result; the filter and the summary both read from it.
        /// </summary>
        private List<UretimdekiItem> _allItems = new();
        /// <summary>
        /// Bound once in the constructor and changed in place, so the grid never needs rebinding.
        /// </summary>
        private ObservableCollection<UretimdekiItem> _filtered = new();

        public UretimdeOlanlarPage()
        {
            InitializeComponent();
            DgUretimde.ItemsSource = _filtered;
            LoadDataAsync();
        }

        /// <summary>
        /// Üretimdeki ürünleri veritabanından çeker
        /// </summary>
        private async void LoadDataAsync()
        {
            try
            {
                var response = await ApiService.ExecuteAsync<List<UretimdekiItem>>(new ApiRequest
                {
                    Action = "get_production_items",
                    Data = new { companyId = GlobalSettings.CurrentCompanyId }
                });

                if (response?.Success == true && response.Data != null)
                {
                    _allItems = response.Data;
                    // Reapplies the current filter text so a refresh keeps the user's filter.
                    ApplyFilter(TxtFilter.Text);
                    UpdateSummary();
                }
                else
                {
                    MessageBox.Show("Üretimdeki ürünler yüklenemedi: " + response?.Message, "Hata", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Veri yüklenirken hata: " + ex.Message, "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Filtre metniyle tabloyu yeniden doldurur
        /// </summary>
        private void ApplyFilter(string filterText)
        {
            _filtered.Clear();
            // Filter and fields are both lowercased with the current culture, making the match
            // case-insensitive.
            var lower = filterText?.ToLower() ?? "";

            // Empty or whitespace-only text shows every item; otherwise an item matches on product
            // name or QR data.
            var items = string.IsNullOrWhiteSpace(lower)
                ? _allItems
                : _allItems.Where(i =>
                    i.ProductName.ToLower().Contains(lower) ||
                    i.QrData.ToLower().Contains(lower)).ToList();

            foreach (var item in items)
                _filtered.Add(item);
        }

        /// <summary>
        /// Özet bilgi kartlarını günceller
        /// </summary>
        private void UpdateSummary()
        {
            // Cards count all loaded items, not the filtered ones, so they stay the same while
            // typing.
            TxtTotalItems.Text = _allItems.Count.ToString();
            TxtTotalQty.Text = _allItems.Sum(i => i.Quantity).ToString("0.##");
            // Items sharing a product name count once.
            TxtUniqueProducts.Text = _allItems.Select(i => i.ProductName).Distinct().Count().ToString();
            TxtSubtitle.Text = $"Son güncelleme: {DateTime.Now:HH:mm:ss} — {_allItems.Count} kalem üretimde";
        }

        private void BtnRefresh_Click(object sender, RoutedEventArgs e)
        {
            LoadDataAsync();
        }

        private void TxtFilter_TextChanged(object sender, TextChangedEventArgs e)
        {
            ApplyFilter(TxtFilter.Text);
        }
    }
}

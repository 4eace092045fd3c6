/*
 * Lets the user enter counted quantities for each non-deleted product and sends one
 * "stok_sayim_duzelt" request for each changed row. Loading fetches products and QR codes and sets
 * each row's CurrentStock to the sum of its "Stoğa Eklendi" and "Üretimde" QR quantities.
 * ApplyFilter then shows the matching rows sorted by name. StokSayimItem raises change
 * notifications only for its two editable fields. Saving reads from _allItems, so rows hidden by
 * the search filter are saved too, and the list is reloaded afterwards.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using Depo_ve_Üretim_Takip.Services;
using Depo_ve_Üretim_Takip.Models;

namespace Depo_ve_Üretim_Takip.Views.Stok
{
    // ── Veri Modeli ────────────────────────────────────────────────────────
    public class StokSayimItem : INotifyPropertyChanged
    {
        public int    ProductId    { get; set; }
        public string Code         { get; set; } = "";
        public string Name         { get; set; } = "";
        public string ColorName    { get; set; } = "";
        public string UnitName     { get; set; } = "";
        /// <summary>
        /// In-stock plus in-production quantity at load time; saving compares the entered quantity
        /// against this value.
        /// </summary>
        public decimal CurrentStock { get; set; }

        /// <summary>
        /// Kept as text so the grid accepts any input; it is parsed only when saving.
        /// </summary>
        private string? _newQuantity;
        public string? NewQuantity
        {
            get => _newQuantity;
            set { _newQuantity = value; OnPropertyChanged(nameof(NewQuantity)); }
        }

        private string? _description;
        public string? Description
        {
            get => _description;
            set { _description = value; OnPropertyChanged(nameof(Description)); }
        }

        public event PropertyChangedEventHandler? PropertyChanged;
        protected void OnPropertyChanged(string name) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }

    // ── Düzeltme Sayfası ──────────────────────────────────────────────────
    public partial class StokDuzeltmePage : Page
    {
        private ObservableCollection<StokSayimItem> _items = new ObservableCollection<StokSayimItem>();
        /// <summary>
        /// Holds every row from the last load; the save reads from here rather than from the
        /// filtered view.
        /// </summary>
        private List<StokSayimItem> _allItems = new List<StokSayimItem>();

        public StokDuzeltmePage()
        {
            InitializeComponent();
            LoadDataAsync();
        }

        private async void LoadDataAsync()
        {
            try
            {
                // Disabled during the load so that a refresh or save cannot start on a half-built
                // list; the finally block re-enables both even after an error.
                BtnSaveAll.IsEnabled = false;
                BtnRefresh.IsEnabled = false;

                var productsRes = await ApiService.ExecuteAsync<List<Models.Product>>(new ApiRequest { Action = "getAll", Table = "products", CompanyId = GlobalSettings.CurrentCompanyId });
                var products = productsRes?.Data?.Where(p => !p.IsDeleted).ToList() ?? new List<Models.Product>();

                var qrCodesRes = await ApiService.ExecuteAsync<List<Models.QrCode>>(new ApiRequest { Action = "getAll", Table = "qr_codes", CompanyId = GlobalSettings.CurrentCompanyId });
                var qrCodes = qrCodesRes?.Data ?? new List<Models.QrCode>();

                // Rows are rebuilt from scratch, so any typed NewQuantity and Description values
                // are discarded on every reload.
                _allItems.Clear();
                foreach (var p in products)
                {
                    decimal depodaki = qrCodes.Where(q => q.ProductId == p.Id && q.Status == "Stoğa Eklendi").Sum(q => q.Quantity);
                    decimal uretimde = qrCodes.Where(q => q.ProductId == p.Id && q.Status == "Üretimde").Sum(q => q.Quantity);
                    _allItems.Add(new StokSayimItem
                    {
                        ProductId = p.Id,
                        Code = p.Code,
                        Name = p.Name,
                        ColorName = string.IsNullOrEmpty(p.ColorName) ? "—" : p.ColorName,
                        UnitName = string.IsNullOrEmpty(p.UnitName) ? "—" : p.UnitName,
                        CurrentStock = depodaki + uretimde
                    });
                }

                ApplyFilter();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Veriler yüklenirken hata: " + ex.Message, "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                BtnSaveAll.IsEnabled = true;
                BtnRefresh.IsEnabled = true;
            }
        }

        private void ApplyFilter()
        {
            string q = TxtSearch.Text.Trim().ToLower();
            // With an empty query the same list instance is reused; otherwise a new filtered list
            // is built.
            var filtered = string.IsNullOrEmpty(q)
                ? _allItems
                : _allItems.Where(i => i.Name.ToLower().Contains(q) || i.Code.ToLower().Contains(q)).ToList();

            _items.Clear();
            foreach (var item in filtered.OrderBy(x => x.Name))
                _items.Add(item);
            DgProducts.ItemsSource = _items;
        }

        private void TxtSearch_TextChanged(object sender, TextChangedEventArgs e) => ApplyFilter();

        private void BtnRefresh_Click(object sender, RoutedEventArgs e) => LoadDataAsync();

        private async void BtnSaveAll_Click(object sender, RoutedEventArgs e)
        {
            // Commas become dots before the invariant parse, so "12,5" reads as 12.5, while
            // "1.234,5" becomes "1.234.5" and is dropped. Rows with blank or unparseable entries
            // are left out entirely rather than counted as failures.
            var rows = _allItems
                .Where(i => !string.IsNullOrWhiteSpace(i.NewQuantity)
                         && decimal.TryParse(i.NewQuantity!.Replace(',', '.'),
                                             System.Globalization.NumberStyles.Any,
                                             System.Globalization.CultureInfo.InvariantCulture, out _))
                .ToList();

            if (!rows.Any())
            {
                MessageBox.Show("Düzeltilecek ürün bulunamadı. Lütfen 'Yeni Miktar' sütununa değer girin.", "Uyarı", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // A missing description only prompts; answering Yes saves with a default description.
            if (rows.Any(i => string.IsNullOrWhiteSpace(i.Description)))
            {
                var result = MessageBox.Show("Bazı satırlarda açıklama girilmemiş. Yine de kaydetmek istiyor musunuz?", "Uyarı", MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (result == MessageBoxResult.No) return;
            }

            BtnSaveAll.IsEnabled = false;
            int success = 0, fail = 0;

            try
            {
                foreach (var item in rows)
                {
                    // Rows reaching this point already parsed in the filter above, so in practice
                    // this branch counts negative quantities as failures.
                    if (!decimal.TryParse(item.NewQuantity!.Replace(',', '.'),
                            System.Globalization.NumberStyles.Any,
                            System.Globalization.CultureInfo.InvariantCulture, out decimal newQty) || newQty < 0)
                    {
                        fail++;
                        continue;
                    }

                    // For example, with 10 in stock and 5 in production, CurrentStock is 15, so an
                    // entry of "15" sends nothing and counts as neither success nor failure.
                    if (newQty - item.CurrentStock == 0) continue; // değişim yok

                    // newQuantity carries the absolute counted quantity, not the difference from
                    // CurrentStock.
                    var reqData = new { companyId = GlobalSettings.CurrentCompanyId, productId = item.ProductId, newQuantity = newQty, description = string.IsNullOrWhiteSpace(item.Description) ? "Stok sayımı düzeltmesi" : item.Description!.Trim(), userId = GlobalSettings.CurrentUserId };
                    // Requests go one at a time. A null or unsuccessful response counts as a
                    // failure, while an exception stops the loop and skips both the summary and
                    // the reload.
                    var res = await ApiService.ExecuteAsync<object>(new ApiRequest { Action = "stok_sayim_duzelt", Data = reqData });
                    if (res?.Success ?? false) { success++; }
                    else { fail++; }
                }

                string msg = $"✓ {success} ürün başarıyla düzeltildi.";
                if (fail > 0) msg += $"\n✗ {fail} ürün düzeltilemedi.";
                MessageBox.Show(msg, "Tamamlandı", MessageBoxButton.OK, MessageBoxImage.Information);

                // Listeyi yenile
                LoadDataAsync();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Kayıt sırasında hata: " + ex.Message, "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                // Re-enabled in finally; the reload started above also turns the button off and
                // back on while it runs.
                BtnSaveAll.IsEnabled = true;
            }
        }
    }
}

/*
 * Lists non-deleted products with a search over name and code, opens an edit dialog per row, and
 * soft-deletes products. _allProducts holds the full server list, and FilterProducts copies the
 * matches into _products, which the grid shows. A confirmed edit or a successful delete triggers a
 * full reload from the server, which reapplies the current search text.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Depo_ve_Üretim_Takip.Models;
using Depo_ve_Üretim_Takip.Modals;
using Depo_ve_Üretim_Takip.Services;

namespace Depo_ve_Üretim_Takip.Views.Urun
{
    public partial class EditProductPage : Page
    {
        /// <summary>
        /// The grid's collection; it is refilled in place on each filter so the grid keeps the same
        /// source.
        /// </summary>
        private ObservableCollection<Product> _products = new();
        /// <summary>
        /// The unfiltered list; it is replaced on every load and never edited directly.
        /// </summary>
        private List<Product> _allProducts = new();

        public EditProductPage()
        {
            InitializeComponent();
            // Async void and not awaited, so the grid is empty until the request completes.
            LoadProductsAsync();
        }

        private async void LoadProductsAsync()
        {
            try
            {
                var prodRes = await ApiService.ExecuteAsync<List<Product>>(new ApiRequest { Action = "getAll", Table = "products", CompanyId = GlobalSettings.CurrentCompanyId });
                // The list is cleared before the response is checked, so a failed load shows an
                // empty grid.
                _allProducts.Clear();
                if (prodRes != null && prodRes.Success && prodRes.Data != null)
                {
                    _allProducts = prodRes.Data.Where(p => !p.IsDeleted).ToList();
                }
                
                FilterProducts();
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Ürünler yüklenirken hata oluştu: {ex.Message}", "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void TxtSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            FilterProducts();
        }

        private void FilterProducts()
        {
            // Matching is case-insensitive through ToLower on both sides; the query "ab" matches a
            // name or code containing "AB".
            string q = TxtSearch.Text?.Trim().ToLower() ?? "";
            
            // An empty query uses _allProducts itself, and any null Name or Code counts as no
            // match.
            var filtered = string.IsNullOrEmpty(q) 
                ? _allProducts 
                : _allProducts.Where(p => 
                    (p.Name?.ToLower().Contains(q) ?? false) || 
                    (p.Code?.ToLower().Contains(q) ?? false)
                ).ToList();

            _products.Clear();
            foreach (var p in filtered) _products.Add(p);
            
            DgProducts.ItemsSource = _products;
        }

        private void BtnEdit_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button btn && btn.DataContext is Product prod)
            {
                var modal = new EditProductModal(prod);
                modal.Owner = Window.GetWindow(this);
                if (modal.ShowDialog() == true)
                {
                    // The list is reloaded only when the dialog returns true; cancelling leaves it
                    // unchanged.
                    LoadProductsAsync();
                }
            }
        }

        private async void BtnDelete_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button btn && btn.DataContext is Product prod)
            {
                var result = MessageBox.Show($"'{prod.Name}' ürününü silmek istediğinize emin misiniz?", "Silme Onayı", MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (result == MessageBoxResult.Yes)
                {
                    // Deletion is an update that sets IsDeleted to true, so the row stays on the
                    // server and the load filter hides it afterwards.
                    var req = new ApiRequest
                    {
                        Action = "update",
                        Table = "products",
                        Id = prod.Id,
                        Data = new { IsDeleted = true, CompanyId = GlobalSettings.CurrentCompanyId }
                    };
                    var res = await ApiService.ExecuteAsync<object>(req);
                    if (res != null && res.Success)
                    {
                        MessageBox.Show("Ürün başarıyla silindi. (Eğer ürün bir raporda kullanılıyorsa, sistem sadece gizleyecektir.)", "Bilgi", MessageBoxButton.OK, MessageBoxImage.Information);
                        // Reloading refetches the list, and the deleted product drops out through
                        // the IsDeleted filter.
                        LoadProductsAsync();
                    }
                    else
                    {
                        MessageBox.Show($"Silme işlemi başarısız: {res?.Message}", "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
        }
    }
}

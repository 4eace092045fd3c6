/*
 * Picker that turns one chosen product and a positive quantity into a ProductDependency, exposed
 * through Result after the dialog closes with true. The full product list is kept so the search
 * box can re-filter it on every keystroke, matching name or code case-insensitively.
 */
using Depo_ve_Üretim_Takip.Models;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Depo_ve_Üretim_Takip.Modals
{
    public partial class AddDependencyModal : Window
    {
        private readonly List<Product> _allProducts;
        public ProductDependency? Result { get; private set; }

        public AddDependencyModal(List<Product> products)
        {
            InitializeComponent();
            _allProducts = products;
            LstProducts.ItemsSource = new System.Collections.ObjectModel.ObservableCollection<Product>(products);
        }

        /// <summary>
        /// An empty or whitespace query restores the full list; otherwise a fresh filtered list
        /// replaces the items, so the current selection may disappear.
        /// </summary>
        private void TxtSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            var q = TxtSearch.Text.Trim().ToLower();
            LstProducts.ItemsSource = string.IsNullOrEmpty(q)
                ? _allProducts
                : _allProducts.Where(p => p.Name.ToLower().Contains(q) || p.Code.ToLower().Contains(q)).ToList();
        }

        private void LstProducts_SelectionChanged(object sender, SelectionChangedEventArgs e) { }

        private void BtnAdd_Click(object sender, RoutedEventArgs e)
        {
            var selected = LstProducts.SelectedItem as Product;
            if (selected == null)
            {
                MessageBox.Show("Lütfen bir ürün seçin.", "Uyarı", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            // Commas become dots before parsing with the invariant culture, so "1,5" and "1.5"
            // both give 1.5; unparsable text, zero and negatives are rejected.
            if (!decimal.TryParse(TxtQty.Text.Replace(',', '.'),
                System.Globalization.NumberStyles.Any,
                System.Globalization.CultureInfo.InvariantCulture, out var qty) || qty <= 0)
            {
                MessageBox.Show("Geçerli bir miktar girin.", "Uyarı", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            // Only the material id, name and consumed quantity are set; other fields of the
            // dependency keep their defaults.
            Result = new ProductDependency
            {
                MaterialProductId = selected.Id,
                MaterialProductName = selected.Name,
                ConsumedQuantity = qty
            };
            DialogResult = true;
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e) => DialogResult = false;
        private void BtnClose_Click(object sender, RoutedEventArgs e) => DialogResult = false;
    }
}

/*
 * Builds a new product from a form and saves it together with its bill of materials. The color,
 * unit and type combo boxes are all filled from the same categories table, each split out by
 * CategoryType. Material dependencies are picked from non-deleted products and kept only in memory
 * until save. Saving creates the product first, because each product_dependencies row needs the
 * new product's Id. The form is reset for the next entry only after the product and every
 * dependency have been stored.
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
    public partial class AddProductPage : Page
    {
        /// <summary>
        /// Grows as colors load and as colors are created through the modal; ObservableCollection
        /// lets the bound combo box show additions without rebinding.
        /// </summary>
        private ObservableCollection<ProductColor> _colors = new();
        private ObservableCollection<Models.Unit> _units = new();
        private ObservableCollection<ProductType> _types = new();
        /// <summary>
        /// Pending dependency rows shown in DgDependencies; nothing here reaches the server until
        /// the product is saved.
        /// </summary>
        private ObservableCollection<ProductDependency> _dependencies = new();
        /// <summary>
        /// Candidate materials for AddDependencyModal; empty until the product load completes, then
        /// replaced rather than appended to.
        /// </summary>
        private List<Product> _allProducts = new();

        public AddProductPage()
        {
            InitializeComponent();
            // The code is generated before anything loads, so the page always opens with a code
            // already in place.
            GenerateProductCode();
            
            DgDependencies.ItemsSource = _dependencies;
            // The loader is async void and not awaited, so the constructor returns before any
            // lookup data arrives and the combo boxes stay empty until it finishes.
            LoadLookupDataAsync();
        }

        private void GenerateProductCode()
        {
            // The code is built from local time down to the second, so two codes generated within
            // the same second are identical.
            TxtCode.Text = $"PRD-{DateTime.Now:yyMMdd-HHmmss}";
        }

        /// <summary>
        /// The categories table is fetched three times, and each copy is deserialized into a
        /// different model and filtered by CategoryType. A response that is null or not successful
        /// is skipped silently. An exception shows one message and skips every load after it,
        /// including the ItemsSource assignments at the end.
        /// </summary>
        private async void LoadLookupDataAsync()
        {
            try
            {
                // Load Categories/Colors
                var catRes = await ApiService.ExecuteAsync<List<Models.ProductColor>>(new ApiRequest { 
                    Action = "getAll", 
                    Table = "categories",
                    CompanyId = GlobalSettings.CurrentCompanyId 
                });
                // A null response, Success false or null Data leaves _colors untouched rather than
                // failing.
                if (catRes?.Success == true && catRes.Data != null)
                {
                    foreach (var c in catRes.Data.Where(x => x.CategoryType == "Color")) _colors.Add(c);
                }

                var unitRes = await ApiService.ExecuteAsync<List<Models.Unit>>(new ApiRequest { 
                    Action = "getAll", 
                    Table = "categories",
                    CompanyId = GlobalSettings.CurrentCompanyId 
                });
                if (unitRes?.Success == true && unitRes.Data != null)
                {
                    foreach (var u in unitRes.Data.Where(x => x.CategoryType == "Unit")) _units.Add(u);
                }

                var typeRes = await ApiService.ExecuteAsync<List<Models.ProductType>>(new ApiRequest { 
                    Action = "getAll", 
                    Table = "categories",
                    CompanyId = GlobalSettings.CurrentCompanyId 
                });
                if (typeRes?.Success == true && typeRes.Data != null)
                {
                    foreach (var t in typeRes.Data.Where(x => x.CategoryType == "Type")) _types.Add(t);
                }

                // Load Products for dependencies
                var prodRes = await ApiService.ExecuteAsync<List<Product>>(new ApiRequest { Action = "getAll", Table = "products", CompanyId = GlobalSettings.CurrentCompanyId });
                if (prodRes?.Success == true && prodRes.Data != null)
                {
                    // Soft-deleted products are dropped so they cannot be chosen as materials.
                    _allProducts = prodRes.Data.Where(p => !p.IsDeleted).ToList();
                }

                // The combo boxes are bound only after all four requests, so they remain unbound
                // if any earlier await throws.
                CmbColor.ItemsSource = _colors;
                CmbUnit.ItemsSource = _units;
                CmbType.ItemsSource = _types;
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Veriler yüklenirken hata oluştu: {ex.Message}", "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private async void BtnAddColor_Click(object sender, RoutedEventArgs e)
        {
            var modal = new AddSimpleItemModal("Yeni Renk Ekle", "Renk Adı:");
            modal.Owner = Window.GetWindow(this);
            // Nothing is sent unless the dialog returns true; cancelling or closing it returns
            // false or null.
            if (modal.ShowDialog() == true)
            {
                var res = await ApiService.ExecuteAsync<Models.ProductColor>(new ApiRequest
                {
                    Action = "create",
                    Table = "categories",
                    Data = new { Name = modal.ItemName, CategoryType = "Color", CompanyId = GlobalSettings.CurrentCompanyId }
                });

                // The returned record carries the server-assigned Id. Adding and selecting it lets
                // a following save use this new color at once.
                if (res != null && res.Success && res.Data != null)
                {
                    _colors.Add(res.Data);
                    CmbColor.SelectedItem = res.Data;
                }
                else
                {
                    MessageBox.Show($"Renk eklenemedi: {res?.Message}", "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        private async void BtnAddUnit_Click(object sender, RoutedEventArgs e)
        {
            var modal = new AddSimpleItemModal("Yeni Birim Ekle", "Birim Adı (örn: Adet, Kg):");
            modal.Owner = Window.GetWindow(this);
            if (modal.ShowDialog() == true)
            {
                var res = await ApiService.ExecuteAsync<Models.Unit>(new ApiRequest
                {
                    Action = "create",
                    Table = "categories",
                    Data = new { Name = modal.ItemName, CategoryType = "Unit", CompanyId = GlobalSettings.CurrentCompanyId }
                });

                if (res != null && res.Success && res.Data != null)
                {
                    // Same pattern as colors: the created unit is appended and selected so it
                    // counts toward the required-unit check on save.
                    _units.Add(res.Data);
                    CmbUnit.SelectedItem = res.Data;
                }
                else
                {
                    MessageBox.Show($"Birim eklenemedi: {res?.Message}", "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        private async void BtnAddType_Click(object sender, RoutedEventArgs e)
        {
            var modal = new AddSimpleItemModal("Yeni Tür Ekle", "Tür Adı (örn: Hammadde, Son Ürün):");
            modal.Owner = Window.GetWindow(this);
            if (modal.ShowDialog() == true)
            {
                var res = await ApiService.ExecuteAsync<Models.ProductType>(new ApiRequest
                {
                    Action = "create",
                    Table = "categories",
                    Data = new { Name = modal.ItemName, CategoryType = "Type", CompanyId = GlobalSettings.CurrentCompanyId }
                });

                if (res != null && res.Success && res.Data != null)
                {
                    // The created type is appended and selected, satisfying the required-type
                    // check on save.
                    _types.Add(res.Data);
                    CmbType.SelectedItem = res.Data;
                }
                else
                {
                    MessageBox.Show($"Tür eklenemedi: {res?.Message}", "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        private void BtnAddDependency_Click(object sender, RoutedEventArgs e)
        {
            // Passes the product list as it stands, so an empty list is passed if products have
            // not finished loading.
            var modal = new AddDependencyModal(_allProducts);
            modal.Owner = Window.GetWindow(this);
            if (modal.ShowDialog() == true && modal.Result != null)
            {
                // Materials are unique per MaterialProductId. A second pick of the same material
                // is rejected and the first entry, with its quantity, is kept.
                if (_dependencies.Any(d => d.MaterialProductId == modal.Result.MaterialProductId))
                {
                    MessageBox.Show("Bu ürün zaten bağımlılıklar listesinde mevcut.", "Uyarı", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                _dependencies.Add(modal.Result);
            }
        }

        private void BtnRemoveDependency_Click(object sender, RoutedEventArgs e)
        {
            // The button's DataContext is the row's ProductDependency, so this removes exactly
            // that row; any other sender is ignored.
            if (sender is Button btn && btn.DataContext is ProductDependency dep)
            {
                _dependencies.Remove(dep);
            }
        }

        private async void BtnSaveProduct_Click(object sender, RoutedEventArgs e)
        {
            // Name, type and unit are required; color may stay empty and is then sent as a null
            // ColorId.
            if (string.IsNullOrWhiteSpace(TxtName.Text) || CmbType.SelectedItem == null || CmbUnit.SelectedItem == null)
            {
                MessageBox.Show("Lütfen zorunlu alanları (*) doldurun.", "Uyarı", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // A comma is turned into a dot before an invariant parse, so "2,5" becomes 2.5.
            // Because NumberStyles.Any allows thousands separators, "1.000,5" becomes "1.000.5"
            // and fails to parse. Zero and negative values are rejected.
            if (!decimal.TryParse(TxtPackageQuantity.Text.Replace(',', '.'), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out decimal packageQty) || packageQty <= 0)
            {
                MessageBox.Show("Lütfen geçerli bir paket miktarı girin.", "Uyarı", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // A null selection gives a null Id through the ?. chain.
            int? colorId = (CmbColor.SelectedItem as Models.ProductColor)?.Id;
            int? unitId = (CmbUnit.SelectedItem as Models.Unit)?.Id;
            int? typeId = (CmbType.SelectedItem as Models.ProductType)?.Id;

            // Code is taken from the text box as shown, which holds the value from
            // GenerateProductCode; only Name is trimmed.
            var productData = new
            {
                Code = TxtCode.Text,
                Name = TxtName.Text.Trim(),
                ColorId = colorId,
                UnitId = unitId,
                TypeId = typeId,
                PackageQuantity = packageQty,
                IsDeleted = false,
                CompanyId = GlobalSettings.CurrentCompanyId
            };

            // The product must be created first, since its Id is the foreign key of every
            // dependency row.
            var res = await ApiService.ExecuteAsync<Product>(new ApiRequest { Action = "create", Table = "products", Data = productData });

            if (res != null && res.Success && res.Data != null)
            {
                // The Id comes from the server's response, not from the form.
                int newProductId = res.Data.Id;

                // Save dependencies
                foreach (var dep in _dependencies)
                {
                    // Dependencies are created one at a time. On the first failure the method
                    // returns, leaving the product and any earlier rows saved and the form not
                    // cleared.
                    var depData = new
                    {
                        ProductId = newProductId,
                        MaterialProductId = dep.MaterialProductId,
                        ConsumedQuantity = dep.ConsumedQuantity
                    };
                    var depRes = await ApiService.ExecuteAsync<object>(new ApiRequest { Action = "create", Table = "product_dependencies", Data = depData });
                    if (depRes == null || !depRes.Success)
                    {
                        MessageBox.Show($"Ürün kaydedildi ancak bağımlılık kaydedilemedi ({dep.MaterialProductName}): {depRes?.Message}", "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }
                }

                MessageBox.Show("Ürün başarıyla kaydedildi.", "Başarılı", MessageBoxButton.OK, MessageBoxImage.Information);

                // The reset runs only after every dependency succeeded. Lookup collections are
                // kept, and a fresh code is generated for the next product.
                TxtName.Clear();
                CmbColor.SelectedItem = null;
                CmbUnit.SelectedItem = null;
                CmbType.SelectedItem = null;
                // Restores the default package quantity of 1.
                TxtPackageQuantity.Text = "1";
                _dependencies.Clear();
                GenerateProductCode();
            }
            else
            {
                // The product itself was not created, so nothing was saved and the form is left as
                // entered.
                MessageBox.Show($"Kaydetme başarısız: {res?.Message}", "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}

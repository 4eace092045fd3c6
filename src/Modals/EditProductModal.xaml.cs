/*
 * Lets the user edit an existing product in a dialog. The constructor starts an unawaited load of
 * the current company's category rows, sorts them into color, unit and type lists, binds those
 * lists to the combo boxes and fills the form from the product passed in. Save checks the form,
 * sends an update for that product's id and closes the dialog with a true result on success.
 * Cancel and Close close it with false.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Depo_ve_Üretim_Takip.Models;
using Depo_ve_Üretim_Takip.Services;

namespace Depo_ve_Üretim_Takip.Modals
{
    public partial class EditProductModal : Window
    {
        private readonly Product _product;
        /// <summary>
        /// Filled once by LoadLookupDataAsync and used both as ComboBox sources and to find the
        /// entries matching the product's current ids.
        /// </summary>
        private ObservableCollection<ProductColor> _colors = new();
        private ObservableCollection<Unit> _units = new();
        private ObservableCollection<ProductType> _types = new();

        public EditProductModal(Product product)
        {
            InitializeComponent();
            _product = product;
            // The call is not awaited, so the constructor returns before the lookups arrive and
            // the form stays empty until the request completes; errors are shown by the method's
            // own catch.
            LoadLookupDataAsync();
        }

        private async void LoadLookupDataAsync()
        {
            try
            {
                var response = await ApiService.ExecuteAsync<List<CategoryRow>>(new ApiRequest
                {
                    Action = "getAll",
                    Table = "categories",
                    CompanyId = GlobalSettings.CurrentCompanyId
                });

                // When the call fails or returns no data, nothing is added, but the code below
                // still binds the empty lists and fills the text fields, and Save then stops at
                // its required-field check.
                if (response != null && response.Success && response.Data != null)
                {
                    // Each row is routed by CategoryType; a row whose type is not Color, Unit or
                    // Type is skipped.
                    foreach (var cat in response.Data)
                    {
                        switch (cat.CategoryType)
                        {
                            case "Color": _colors.Add(new ProductColor { Id = cat.Id, Name = cat.CategoryName }); break;
                            case "Unit": _units.Add(new Unit { Id = cat.Id, Name = cat.CategoryName }); break;
                            case "Type": _types.Add(new ProductType { Id = cat.Id, Name = cat.CategoryName }); break;
                        }
                    }
                }

                // ComboBox'lara ItemsSource ata
                CmbColor.ItemsSource = _colors;
                CmbUnit.ItemsSource = _units;
                CmbType.ItemsSource = _types;

                // Mevcut değerleri seçili hale getir
                CmbColor.SelectedItem = _colors.FirstOrDefault(c => c.Id == _product.ColorId);
                // FirstOrDefault yields null when no entry has the product's id, which leaves that
                // combo unselected.
                CmbUnit.SelectedItem = _units.FirstOrDefault(u => u.Id == _product.UnitId);
                CmbType.SelectedItem = _types.FirstOrDefault(t => t.Id == _product.TypeId);

                TxtCode.Text = _product.Code;
                TxtName.Text = _product.Name;
                // Shows at most two decimals in the current culture, e.g. 10 as "10" and 3.456 as
                // "3.46"; a comma separator is accepted again by the parse in BtnSave_Click.
                TxtPackageQuantity.Text = _product.PackageQuantity.ToString("0.##");
            }
            catch (Exception ex)
            {
                MessageBox.Show("Veriler yüklenirken hata: " + ex.Message, "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private async void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            // Color is optional; only name, type and unit are required.
            if (string.IsNullOrWhiteSpace(TxtName.Text) || CmbType.SelectedItem == null || CmbUnit.SelectedItem == null)
            {
                MessageBox.Show("Lütfen zorunlu alanları (*) doldurun.", "Uyarı", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Commas become dots, so both "2,5" and "2.5" parse as 2.5 under the invariant
            // culture; zero, negative and unparsable values are rejected.
            if (!decimal.TryParse(TxtPackageQuantity.Text.Replace(',', '.'), NumberStyles.Any, CultureInfo.InvariantCulture, out decimal packageQty) || packageQty <= 0)
            {
                MessageBox.Show("Lütfen geçerli bir paket miktarı girin.", "Uyarı", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // colorId stays null when no color is chosen; unit and type are non-null after the
            // check above.
            var colorId = (CmbColor.SelectedItem as ProductColor)?.Id;
            var unitId = (CmbUnit.SelectedItem as Unit)?.Id;
            var typeId = (CmbType.SelectedItem as ProductType)?.Id;

            // Becomes the request's Data with snake_case keys; the product id is sent both here
            // and as the request's Id.
            var updateData = new
            {
                id = _product.Id,
                name = TxtName.Text.Trim(),
                color_id = colorId,
                unit_id = unitId,
                type_id = typeId,
                package_quantity = packageQty,
                company_id = GlobalSettings.CurrentCompanyId
            };

            try
            {
                var response = await ApiService.ExecuteAsync<object>(new ApiRequest
                {
                    Action = "update",
                    Table = "products",
                    Id = _product.Id,
                    Data = updateData
                });

                if (response != null && response.Success)
                {
                    MessageBox.Show("Ürün başarıyla güncellendi.", "Başarılı", MessageBoxButton.OK, MessageBoxImage.Information);
                    this.DialogResult = true;
                }
                else
                {
                    // response?.Message stops a null response from throwing; the message part is
                    // then empty.
                    MessageBox.Show("Güncelleme başarısız: " + response?.Message, "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Bağlantı hatası: " + ex.Message, "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e) => this.DialogResult = false;
        private void BtnClose_Click(object sender, RoutedEventArgs e) => this.DialogResult = false;

        /// <summary>
        /// Shape of a categories row; the JSON key "name" is mapped onto CategoryName.
        /// </summary>
        private class CategoryRow
        {
            public int Id { get; set; }
            [System.Text.Json.Serialization.JsonPropertyName("name")] public string CategoryName { get; set; } = "";
            public string CategoryType { get; set; } = "";
        }
    }
}

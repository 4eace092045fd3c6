/*
 * Shows production records for a date range picked with two date pickers, both starting at today,
 * and exports the shown rows to PDF or Excel. LoadDataAsync fetches products, users and production
 * records for the current company one after another, keeps records inside the range, fills in
 * product and user names by id, and puts them in _records for the grid. ExportReport reads only
 * _records, so it exports whatever the last successful load produced.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Depo_ve_Üretim_Takip.Models;
using Depo_ve_Üretim_Takip.Services;

namespace Depo_ve_Üretim_Takip.Views.Uretim
{
    public partial class UretimRaporuPage : Page
    {
        /// <summary>
        /// Bound to the grid and reused across loads; ExportReport reads it as the set of rows to
        /// export.
        /// </summary>
        private ObservableCollection<ProductionRecord> _records = new();

        public UretimRaporuPage()
        {
            InitializeComponent();
            DpStart.SelectedDate = DateTime.Today;
            DpEnd.SelectedDate = DateTime.Today;
            // Runs without being awaited, so the page appears before data arrives; errors are
            // caught inside LoadDataAsync.
            LoadDataAsync();
        }

        private async void LoadDataAsync()
        {
            try
            {
                var productRes = await ApiService.ExecuteAsync<List<Product>>(new ApiRequest
                {
                    Action = "getAll", Table = "products", CompanyId = GlobalSettings.CurrentCompanyId
                });
                // A failed or empty products call gives an empty list, so names simply stay as the
                // record came.
                var products = productRes?.Data ?? new List<Product>();

                var userRes = await ApiService.ExecuteAsync<List<User>>(new ApiRequest
                {
                    Action = "getAll", Table = "users", CompanyId = GlobalSettings.CurrentCompanyId
                });
                var users = userRes?.Data ?? new List<User>();

                var prodRes = await ApiService.ExecuteAsync<List<ProductionRecord>>(new ApiRequest
                {
                    Action = "getAll", Table = "production_records", CompanyId = GlobalSettings.CurrentCompanyId
                });

                // Only the production call's Success flag is checked; lookups from the other two
                // calls are optional.
                if (prodRes != null && prodRes.Success && prodRes.Data != null)
                {
                    // Start is the picked date at midnight. End is pushed to the last tick of its
                    // day, so picking 5 March gives 5 March 23:59:59.9999999 and every record that
                    // day is included; an empty picker leaves that side unbounded.
                    var start = DpStart.SelectedDate ?? DateTime.MinValue;
                    var end = DpEnd.SelectedDate.HasValue
                        ? DpEnd.SelectedDate.Value.Date.AddDays(1).AddTicks(-1)
                        : DateTime.MaxValue;

                    var filtered = prodRes.Data
                        .Where(r => r.ProductionDate >= start && r.ProductionDate <= end)
                        .ToList();

                    _records.Clear();
                    foreach (var record in filtered)
                    {
                        // Linear search per record; with no matching id the name from the API is
                        // left as is.
                        var prod = products.FirstOrDefault(p => p.Id == record.ProductId);
                        if (prod != null) record.ProductName = prod.Name;

                        var usr = users.FirstOrDefault(u => u.Id == record.UserId);
                        if (usr != null) record.UserName = usr.FullName;

                        _records.Add(record);
                    }

                    DgProduction.ItemsSource = _records;
                }
                else
                {
                    // If the response is null, the null message adds nothing to the text.
                    MessageBox.Show("Üretim kayıtları yüklenemedi: " + prodRes?.Message, "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Veriler yüklenirken hata oluştu: " + ex.Message, "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void BtnFilter_Click(object sender, RoutedEventArgs e)
        {
            // Filtering refetches all three tables from the API instead of reusing earlier
            // results.
            LoadDataAsync();
        }

        private void BtnExportPdf_Click(object sender, RoutedEventArgs e)
        {
            ExportReport("PDF");
        }

        private void BtnExportExcel_Click(object sender, RoutedEventArgs e)
        {
            ExportReport("Excel");
        }

        private void ExportReport(string type)
        {
            // Nothing to write if the last load gave no rows or failed before filling the list.
            if (_records.Count == 0)
            {
                MessageBox.Show("Dışa aktarılacak kayıt bulunamadı.", "Uyarı", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            try
            {
                var headers = new List<string> { "Tarih", "Ürün", "Üretilen Miktar", "Personel" };
                // Each row follows header order; quantity uses "0.##", so 12.50 becomes "12.5" and
                // 3 becomes "3", with the current culture's decimal separator.
                var rows = _records.Select(r => new List<string>
                {
                    r.ProductionDate.ToString("dd.MM.yyyy HH:mm"),
                    r.ProductName,
                    r.ProducedQuantity.ToString("0.##"),
                    r.UserName
                }).Cast<System.Collections.Generic.IList<string>>().ToList();

                string filePath;
                if (type == "PDF")
                {
                    filePath = ReportExporter.PrepareFilePath("UretimRaporu", ".pdf");
                    ReportExporter.ExportToPdf("Üretim Raporu", headers, rows, filePath, "");
                }
                else
                {
                    filePath = ReportExporter.PrepareFilePath("UretimRaporu", ".xlsx");
                    ReportExporter.ExportToExcel(headers, rows, "Üretim Kayıtları", filePath);
                }

                MessageBox.Show($"Rapor başarıyla kaydedildi:\n{filePath}", "Başarılı", MessageBoxButton.OK, MessageBoxImage.Information);

                // Klasörü aç
                Process.Start("explorer.exe", $"/select,\"{filePath}\"");
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Rapor kaydedilirken hata oluştu: {ex.Message}", "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}

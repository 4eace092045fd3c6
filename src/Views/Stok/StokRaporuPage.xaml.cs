/*
 * Shows stock movements within a date range set by two date pickers, which default to today, and
 * exports the rows shown to PDF or Excel through ReportExporter. Each Filter click fetches all of
 * the company's movements and filters them locally by the range, newest first. Export reads
 * _movements, so it matches the last successful load rather than dates picked since then. After
 * saving, Explorer opens with the new file selected.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using Depo_ve_Üretim_Takip.Models;
using Depo_ve_Üretim_Takip.Services;

namespace Depo_ve_Üretim_Takip.Views.Stok
{
    public partial class StokRaporuPage : Page
    {
        /// <summary>
        /// Bound to the grid; it is also the data source for export.
        /// </summary>
        private ObservableCollection<StockMovement> _movements = new ObservableCollection<StockMovement>();

        public StokRaporuPage()
        {
            InitializeComponent();
            // Start and end both default to today, so the first load shows only today's movements.
            DpStart.SelectedDate = DateTime.Today;
            DpEnd.SelectedDate = DateTime.Today;

            LoadDataAsync();
        }

        private async void LoadDataAsync()
        {
            try
            {
                var movesRes = await ApiService.ExecuteAsync<List<StockMovement>>(new ApiRequest { Action = "getAll", Table = "stock_movements", CompanyId = GlobalSettings.CurrentCompanyId });
                if (movesRes != null && movesRes.Success && movesRes.Data != null)
                {
                    // With no start date there is no lower bound.
                    DateTime start = DpStart.SelectedDate ?? DateTime.MinValue;
                    // The end is pushed to the last tick of its day, so an end day D becomes D
                    // 23:59:59.9999999 and movements later that day are included. With no end date
                    // there is no upper bound.
                    DateTime end = DpEnd.SelectedDate.HasValue
                        ? DpEnd.SelectedDate.Value.Date.AddDays(1).AddTicks(-1)
                        : DateTime.MaxValue;

                    // Both ends of the range are inclusive.
                    var filtered = movesRes.Data.Where(r => r.MovementDate >= start && r.MovementDate <= end).OrderByDescending(x => x.MovementDate).ToList();
                    _movements.Clear();
                    foreach (var m in filtered)
                    {
                        _movements.Add(m);
                    }

                    DgMovements.ItemsSource = _movements;
                }
                else
                {
                    MessageBox.Show("Stok hareketleri yüklenemedi: " + movesRes?.Message, "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Veriler yüklenirken hata oluştu: " + ex.Message, "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void BtnFilter_Click(object sender, RoutedEventArgs e)
        {
            // Refetches from the API on each click instead of reusing earlier data.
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
            // Prevents writing an empty file when nothing is shown.
            if (_movements.Count == 0)
            {
                MessageBox.Show("Dışa aktarılacak kayıt bulunamadı.", "Uyarı", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            try
            {
                var headers = new List<string> { "Tarih", "Depo", "Ürün", "Hareket Türü", "Miktar", "Personel", "Açıklama" };
                // Columns follow the header order. "0.##" prints at most two decimals with no
                // trailing zeros: 3 gives "3", 12.5 gives "12.5", 1.256 gives "1.26". A null
                // Description becomes empty.
                var rows = _movements.Select(m => new List<string>
                {
                    m.MovementDate.ToString("dd.MM.yyyy HH:mm"),
                    m.WarehouseName,
                    m.ProductName,
                    m.MovementType,
                    m.Quantity.ToString("0.##"),
                    m.UserName,
                    m.Description ?? ""
                }).ToList<IList<string>>();

                string path;
                // Any type other than "PDF" produces Excel.
                if (type == "PDF")
                {
                    path = ReportExporter.PrepareFilePath("StokRaporu", ".pdf");
                    ReportExporter.ExportToPdf("Stok Hareketi Raporu", headers, rows, path, "");
                }
                else
                {
                    path = ReportExporter.PrepareFilePath("StokRaporu", ".xlsx");
                    ReportExporter.ExportToExcel(headers, rows, "Stok Hareketleri", path);
                }

                MessageBox.Show("Rapor başarıyla kaydedildi:\n" + path, "Başarılı", MessageBoxButton.OK, MessageBoxImage.Information);

                // Dosyayı gösteren Explorer penceresini aç
                Process.Start("explorer.exe", "/select,\"" + path + "\"");
            }
            catch (Exception ex)
            {
                // This also catches a failure to start Explorer, which happens after the success
                // message has already been shown.
                MessageBox.Show("Rapor kaydedilirken hata oluştu: " + ex.Message, "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}

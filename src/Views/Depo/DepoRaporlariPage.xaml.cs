/*
 * Shows a company's warehouse movements in a grid, filtered by warehouse and date range, and
 * exports the filtered rows to PDF or Excel. The constructor starts loading the warehouse list,
 * and once that list is bound, all movements are fetched into `_allMovements`. `FilterData` copies
 * the matching subset into `_movements`, which is what the grid shows. Export reads `_movements`,
 * so a report holds exactly the rows on screen.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Depo_ve_Üretim_Takip.Models;
using Depo_ve_Üretim_Takip.Services;

namespace Depo_ve_Üretim_Takip.Views.Depo
{
    public partial class DepoRaporlariPage : Page
    {
        /// <summary>
        /// Filtered view bound to the grid; rebuilt in place on every filter pass and the only
        /// source for export.
        /// </summary>
        private ObservableCollection<WarehouseMovement> _movements = new ObservableCollection<WarehouseMovement>();
        /// <summary>
        /// Every movement returned by the server for the current company, kept so refiltering needs
        /// no new request.
        /// </summary>
        private ObservableCollection<WarehouseMovement> _allMovements = new ObservableCollection<WarehouseMovement>();

        public DepoRaporlariPage()
        {
            InitializeComponent();
            LoadFiltersAsync();
            // The default range covers the last seven days plus today, eight calendar days in all.
            DpStart.SelectedDate = DateTime.Today.AddDays(-7);
            DpEnd.SelectedDate = DateTime.Today;
        }

        private async void LoadFiltersAsync()
        {
            try
            {
                var response = await ApiService.ExecuteAsync<List<Warehouse>>(new ApiRequest { Action = "getAll", Table = "warehouses", CompanyId = GlobalSettings.CurrentCompanyId });
                // Id 0 is the "all warehouses" entry; `FilterData` treats a selected value of 0 as
                // no warehouse filter.
                var allWarehouses = new List<Warehouse> { new Warehouse { Id = 0, Name = "Tüm Depolar" } };
                
                if (response != null && response.Success && response.Data != null)
                {
                    allWarehouses.AddRange(response.Data);
                }
                
                CmbWarehouse.ItemsSource = allWarehouses;
                CmbWarehouse.SelectedIndex = 0;
                
                // Movements are loaded only after the combo is filled, so the first filter pass
                // has a warehouse selection to read.
                LoadDataAsync();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Filtreler yüklenirken hata: " + ex.Message, "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private async void LoadDataAsync()
        {
            try
            {
                var response = await ApiService.ExecuteAsync<List<WarehouseMovement>>(new ApiRequest { Action = "getAll", Table = "warehouse_movements", CompanyId = GlobalSettings.CurrentCompanyId });
                
                // Clearing before the null check means a failed or empty response leaves the grid
                // empty rather than showing old rows.
                _allMovements.Clear();
                if (response != null && response.Success && response.Data != null)
                {
                    foreach (var item in response.Data)
                    {
                        _allMovements.Add(item);
                    }
                }
                
                FilterData();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Depo hareketleri yüklenirken hata: " + ex.Message, "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void FilterData()
        {
            // A null selection falls back to 0, which means all warehouses.
            int selectedWhId = (int?)CmbWarehouse.SelectedValue ?? 0;
            // Missing picker dates open the range fully: MinValue for the start, MaxValue for the
            // end.
            DateTime startDate = DpStart.SelectedDate ?? DateTime.MinValue;
            DateTime endDate = DpEnd.SelectedDate ?? DateTime.MaxValue;
            // Adding 23:59:59 to endDate
            if (endDate != DateTime.MaxValue)
                endDate = endDate.Date.AddDays(1).AddTicks(-1);

            var filtered = _allMovements.Where(m => 
                (selectedWhId == 0 || m.WarehouseId == selectedWhId) &&
                m.MovementDate >= startDate && m.MovementDate <= endDate).ToList();

            _movements.Clear();
            foreach (var m in filtered) _movements.Add(m);
            // The same collection instance is reassigned each time; its contents were already
            // replaced above.
            DgMovements.ItemsSource = _movements;
        }

        private void BtnFilter_Click(object sender, RoutedEventArgs e)
        {
            FilterData();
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
            // Checks the filtered set, so a filter that matches nothing also blocks export.
            if (!_movements.Any())
            {
                MessageBox.Show("Dışa aktarılacak veri bulunamadı.", "Uyarı", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            try
            {
                var headers = new List<string> { "Tarih", "Depo", "Ürün", "Hareket Türü", "Miktar", "Personel", "Açıklama" };
                // Each cell is formatted as text. "0.##" gives 3 → "3", 12.5 → "12.5" and 2.456 →
                // "2.46". A null description becomes an empty cell. Each row is typed as
                // `IList<string>`, so `rows` is a `List<IList<string>>`.
                var rows = _movements.Select(m => new List<string> { 
                    m.MovementDate.ToString("dd.MM.yyyy HH:mm"), 
                    m.WarehouseName, 
                    m.ProductName, 
                    m.MovementType, 
                    m.Quantity.ToString("0.##"), 
                    m.UserName, 
                    m.Description ?? "" 
                } as IList<string>).ToList();

                string filePath;
                // Any type other than "PDF" produces an Excel file.
                if (type == "PDF")
                {
                    filePath = ReportExporter.PrepareFilePath("DepoRaporu", ".pdf");
                    ReportExporter.ExportToPdf("Depo Hareket Raporu", headers, rows, filePath, "");
                }
                else
                {
                    filePath = ReportExporter.PrepareFilePath("DepoRaporu", ".xlsx");
                    ReportExporter.ExportToExcel(headers, rows, "Depo Hareketleri", filePath);
                }

                MessageBox.Show($"Rapor başarıyla kaydedildi:\n{filePath}", "Başarılı", MessageBoxButton.OK, MessageBoxImage.Information);
                
                // Open file explorer to the file
                System.Diagnostics.Process.Start("explorer.exe", $"/select,\"{filePath}\"");
            }
            catch (Exception ex)
            {
                MessageBox.Show("Rapor kaydedilirken hata oluştu: " + ex.Message, "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}

/*
 * Lists production report files saved under the application's reports folder, newest first, and
 * lets the user narrow them to one creation day, open one with its associated program, or delete
 * it. LoadReports rescans the disk into _allReports, then FilterReports copies the matching subset
 * into _reports, which the grid shows. Deleting a file or finding one missing goes back through
 * LoadReports, so the grid is rebuilt from what is actually on disk.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Depo_ve_Üretim_Takip.Services;

namespace Depo_ve_Üretim_Takip.Views.Uretim
{
    /// <summary>
    /// One row per report file; FileSize is already formatted text, not a byte count.
    /// </summary>
    public class UretimSavedReportItem
    {
        public string FilePath { get; set; } = "";
        public string FileName { get; set; } = "";
        public DateTime CreationDate { get; set; }
        public string FileSize { get; set; } = "";
    }

    public partial class UretimKayitliRaporlarPage : Page
    {
        /// <summary>
        /// Source of the grid; it is cleared and refilled in place instead of replaced.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<UretimSavedReportItem> _reports
            = new();
        /// <summary>
        /// Full scan result before the date filter, kept so the filter can be changed without
        /// touching the disk again.
        /// </summary>
        private List<UretimSavedReportItem> _allReports = new();

        public UretimKayitliRaporlarPage()
        {
            InitializeComponent();
            LoadReports();
        }

        private void LoadReports()
        {
            try
            {
                _allReports.Clear();

                // Uygulama dizinindeki reports klasörünü tara
                string reportDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "reports");

                // With no reports folder the list stays empty, and FilterReports still runs and
                // empties the grid.
                if (Directory.Exists(reportDir))
                {
                    // Searches subfolders too and keeps paths ending in ".pdf" or ".xlsx" whose
                    // file name starts with "UretimRaporu_"; both checks are case-sensitive, so
                    // "UretimRaporu_a.PDF" is left out.
                    var files = Directory.GetFiles(reportDir, "*.*", SearchOption.AllDirectories)
                                         .Where(f => (f.EndsWith(".pdf") || f.EndsWith(".xlsx")) && 
                                                     Path.GetFileName(f).StartsWith("UretimRaporu_"))
                                         .ToList();

                    foreach (var file in files)
                    {
                        var info = new FileInfo(file);
                        // Size uses integer division, so 1500 bytes shows as "1 KB" and anything
                        // under 1024 bytes as "0 KB".
                        _allReports.Add(new UretimSavedReportItem
                        {
                            FilePath = info.FullName,
                            FileName = info.Name,
                            CreationDate = info.CreationTime,
                            FileSize = $"{info.Length / 1024} KB"
                        });
                    }
                }

                // Tarihe göre sırala (en yeni en üstte)
                _allReports = _allReports.OrderByDescending(r => r.CreationDate).ToList();

                // Applies the current date filter to the fresh, sorted list.
                FilterReports();
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Raporlar yüklenirken hata oluştu: {ex.Message}", "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void FilterReports()
        {
            var filtered = _allReports.AsEnumerable();

            if (DpFilterDate.SelectedDate.HasValue)
            {
                // Compares calendar days only, so a file created at 23:59 matches a picked date at
                // midnight of the same day.
                filtered = filtered.Where(r => r.CreationDate.Date == DpFilterDate.SelectedDate.Value.Date);
            }

            _reports.Clear();
            foreach (var item in filtered)
            {
                _reports.Add(item);
            }

            DgReports.ItemsSource = _reports;
        }

        private void DpFilterDate_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            FilterReports();
        }

        private void BtnClearFilter_Click(object sender, RoutedEventArgs e)
        {
            // Only clears the picker; the grid is refreshed when the picker's SelectedDateChanged
            // handler runs FilterReports.
            DpFilterDate.SelectedDate = null;
        }

        private void BtnOpen_Click(object sender, RoutedEventArgs e)
        {
            // The clicked button's DataContext is the row's item, so each row's button acts on its
            // own file.
            if (sender is Button btn && btn.DataContext is UretimSavedReportItem report)
            {
                if (File.Exists(report.FilePath))
                {
                    try
                    {
                        // UseShellExecute lets the operating system pick the program registered
                        // for .pdf or .xlsx.
                        Process.Start(new ProcessStartInfo(report.FilePath) { UseShellExecute = true });
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("Dosya açılamadı: " + ex.Message, "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
                else
                {
                    MessageBox.Show("Dosya bulunamadı.", "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
                    // The file vanished since the last scan, so rescan to drop the stale row.
                    LoadReports();
                }
            }
        }

        private void BtnDelete_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button btn && btn.DataContext is UretimSavedReportItem report)
            {
                if (MessageBox.Show($"'{report.FileName}' dosyasını silmek istediğinize emin misiniz?", "Silme Onayı", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                {
                    try
                    {
                        // An already removed file is skipped without error, and the list is still
                        // refreshed.
                        if (File.Exists(report.FilePath))
                        {
                            File.Delete(report.FilePath);
                        }
                        LoadReports();
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show($"Dosya silinirken hata oluştu: {ex.Message}", "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
        }
    }
}

/*
 * Lists the stock report files saved under the "reports" folder next to the application: PDF and
 * XLSX files whose names start with "StokRaporu_", newest first. An optional date picker narrows
 * the list to files created on a single day. _allReports holds the full scan, and FilterReports
 * rebuilds the grid-bound _reports from it. Opening hands a file to the shell's default program.
 * Deleting asks for confirmation, removes the file and rescans. A file that has gone missing also
 * triggers a rescan, so the list matches the disk again.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Depo_ve_Üretim_Takip.Models;
using Depo_ve_Üretim_Takip.Services;

namespace Depo_ve_Üretim_Takip.Views.Stok
{
    public partial class StokKayitliRaporlarPage : Page
    {
        /// <summary>
        /// Bound to the grid and refilled in place by FilterReports.
        /// </summary>
        private ObservableCollection<StokSavedReportItem> _reports = new ObservableCollection<StokSavedReportItem>();
        /// <summary>
        /// Result of the last folder scan, newest first.
        /// </summary>
        private List<StokSavedReportItem> _allReports = new List<StokSavedReportItem>();

        public StokKayitliRaporlarPage()
        {
            InitializeComponent();
            LoadReports();
        }

        private void LoadReports()
        {
            try
            {
                // Cleared first so that a rescan does not duplicate entries. If the folder does
                // not exist, the list stays empty and the grid is emptied.
                _allReports.Clear();
                string reportsDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "reports");

                if (Directory.Exists(reportsDir))
                {
                    // Subfolders are searched too. The extension test is case-sensitive, so ".PDF"
                    // files are skipped. The prefix is checked on the file name only, not the
                    // folder path.
                    var files = Directory.GetFiles(reportsDir, "*.*", SearchOption.AllDirectories)
                        .Where(f => (f.EndsWith(".pdf") || f.EndsWith(".xlsx")) && Path.GetFileName(f).StartsWith("StokRaporu_"))
                        .ToList();

                    foreach (var file in files)
                    {
                        var fileInfo = new FileInfo(file);
                        // FileSize uses integer division: 1536 bytes shows as "1 KB", and anything
                        // under 1024 bytes shows as "0 KB".
                        _allReports.Add(new StokSavedReportItem
                        {
                            FilePath = fileInfo.FullName,
                            FileName = fileInfo.Name,
                            CreationDate = fileInfo.CreationTime,
                            FileSize = $"{fileInfo.Length / 1024} KB"
                        });
                    }
                }

                _allReports = _allReports.OrderByDescending(r => r.CreationDate).ToList();
                FilterReports();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Raporlar yüklenirken hata oluştu: " + ex.Message, "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void FilterReports()
        {
            IEnumerable<StokSavedReportItem> displayed = _allReports;

            if (DpFilterDate.SelectedDate.HasValue)
            {
                // Only the calendar day is compared, so a file created at 14:30 matches when its
                // day is picked.
                displayed = displayed.Where(r => r.CreationDate.Date == DpFilterDate.SelectedDate.Value.Date);
            }

            _reports.Clear();
            foreach (var item in displayed)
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
            // Clearing the date raises SelectedDateChanged, which reruns FilterReports, so no
            // direct call is needed here.
            DpFilterDate.SelectedDate = null;
        }

        private void BtnOpen_Click(object sender, RoutedEventArgs e)
        {
            // Each row's button gets its report item through DataContext, so the handler knows
            // which file was clicked.
            if (sender is Button btn && btn.DataContext is StokSavedReportItem item)
            {
                if (File.Exists(item.FilePath))
                {
                    try
                    {
                        // UseShellExecute is needed to open a document with its associated program
                        // instead of starting it as an executable.
                        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                        {
                            FileName = item.FilePath,
                            UseShellExecute = true
                        });
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("Dosya açılamadı: " + ex.Message, "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
                else
                {
                    MessageBox.Show("Dosya bulunamadı.", "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
                    // Rescans so the stale entry disappears from the grid.
                    LoadReports();
                }
            }
        }

        private void BtnDelete_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button btn && btn.DataContext is StokSavedReportItem item)
            {
                if (MessageBox.Show($"'{item.FileName}' dosyasını silmek istediğinize emin misiniz?", "Silme Onayı", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    try
                    {
                        // A file that is already gone is not an error; the list is simply
                        // reloaded.
                        if (File.Exists(item.FilePath))
                        {
                            File.Delete(item.FilePath);
                        }
                        LoadReports();
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("Dosya silinirken hata oluştu: " + ex.Message, "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
        }
    }
}

/*
 * Lists saved warehouse report files found on disk, newest first, and lets the user narrow them to
 * one creation day, open one in its associated program or delete it. LoadReports scans the reports
 * folder into _allReports, and FilterReports copies the matching entries into the bound _reports
 * collection. A filter change, a delete, or an attempt to open a file that no longer exists runs
 * this path again.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Depo_ve_Üretim_Takip.Views.Depo
{
    /// <summary>
    /// One grid row built from a FileInfo; FileSize is preformatted text, not a number.
    /// </summary>
    public class SavedReportItem
    {
        public string FilePath { get; set; } = "";
        public string FileName { get; set; } = "";
        public DateTime CreationDate { get; set; }
        public string FileSize { get; set; } = "";
    }

    public partial class DepoKayitliRaporlarPage : Page
    {
        private ObservableCollection<SavedReportItem> _reports = new ObservableCollection<SavedReportItem>();
        /// <summary>
        /// The full sorted scan result; _reports holds only the entries that pass the date filter.
        /// </summary>
        private List<SavedReportItem> _allReports = new List<SavedReportItem>();

        public DepoKayitliRaporlarPage()
        {
            InitializeComponent();
            LoadReports();
        }

        private void LoadReports()
        {
            try
            {
                _allReports.Clear();
                string reportsDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "reports");
                if (Directory.Exists(reportsDir))
                {
                    // Subfolders are searched too. Both name tests are case-sensitive, so
                    // "DepoRaporu_x.PDF" and "deporaporu_x.pdf" are skipped.
                    var files = Directory.GetFiles(reportsDir, "*.*", SearchOption.AllDirectories)
                                         .Where(f => (f.EndsWith(".pdf") || f.EndsWith(".xlsx")) && Path.GetFileName(f).StartsWith("DepoRaporu_"))
                                         .ToList();

                    foreach (var file in files)
                    {
                        var info = new FileInfo(file);
                        _allReports.Add(new SavedReportItem
                        {
                            FilePath = info.FullName,
                            FileName = info.Name,
                            CreationDate = info.CreationTime,
                            FileSize = $"{info.Length / 1024} KB"
                        });
                    }
                }
                
                // Sorting
                _allReports = _allReports.OrderByDescending(r => r.CreationDate).ToList();
                
                // Re-applies the current date filter, so a reload keeps the chosen day. Where
                // preserves the newest-first order.
                FilterReports();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Raporlar yüklenirken hata oluştu: " + ex.Message, "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void FilterReports()
        {
            var tmpFiltered = _allReports.AsEnumerable();
            
            if (DpFilterDate.SelectedDate.HasValue)
            {
                // Only the date parts are compared, so any file created on the chosen day matches
                // whatever its time.
                tmpFiltered = tmpFiltered.Where(r => r.CreationDate.Date == DpFilterDate.SelectedDate.Value.Date);
            }

            _reports.Clear();
            foreach (var r in tmpFiltered)
                _reports.Add(r);

            // The same collection instance is reused, and clearing and refilling it updates the
            // grid through change notifications.
            DgReports.ItemsSource = _reports;
        }

        private void DpFilterDate_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            FilterReports();
        }

        private void BtnClearFilter_Click(object sender, RoutedEventArgs e)
        {
            // If no date was selected, nothing changes and no refresh runs, which leaves the
            // already unfiltered list as it is.
            DpFilterDate.SelectedDate = null;
            // FilterReports() will be triggered by SelectedDateChanged event
        }

        private void BtnOpen_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button btn && btn.DataContext is SavedReportItem item)
            {
                if (File.Exists(item.FilePath))
                {
                    // UseShellExecute lets the operating system open the file with the program
                    // registered for its extension.
                    var ps = new ProcessStartInfo(item.FilePath) { UseShellExecute = true };
                    try
                    {
                        Process.Start(ps);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("Dosya açılamadı: " + ex.Message, "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
                else
                {
                    MessageBox.Show("Dosya bulunamadı.", "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
                    // Reloads so the missing file drops out of the list.
                    LoadReports();
                }
            }
        }

        private void BtnDelete_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button btn && btn.DataContext is SavedReportItem item)
            {
                var res = MessageBox.Show($"'{item.FileName}' dosyasını silmek istediğinize emin misiniz?", "Silme Onayı", MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (res == MessageBoxResult.Yes)
                {
                    try
                    {
                        // A file that is already gone is not treated as an error; the reload just
                        // removes it from the list.
                        if (File.Exists(item.FilePath)) File.Delete(item.FilePath);
                        LoadReports();
                    }
                    catch(Exception ex)
                    {
                        MessageBox.Show("Dosya silinirken hata oluştu: " + ex.Message, "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
        }
    }
}

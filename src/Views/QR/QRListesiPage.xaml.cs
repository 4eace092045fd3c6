/*
 * Loads the company's QR codes, products and users from the API, copies product and user display
 * names onto each code, and shows the codes newest first in a grid. The full sorted list is kept
 * in _allQrCodes. _qrCodes holds only the rows that match the search box and the status combo box.
 * Each load and each filter change rebuilds that subset from the full list, and Refresh reruns the
 * whole load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Depo_ve_Üretim_Takip.Services;
using Depo_ve_Üretim_Takip.Models;
using System.Collections.ObjectModel;

namespace Depo_ve_Üretim_Takip.Views.QR
{
    public partial class QRListesiPage : Page
    {
        /// <summary>
        /// Bound to the grid. FilterData clears and refills it in place instead of replacing it.
        /// </summary>
        private ObservableCollection<QrCode> _qrCodes = new ObservableCollection<QrCode>();
        /// <summary>
        /// Enriched and sorted result of the last successful load. It is the only source FilterData
        /// reads from.
        /// </summary>
        private List<QrCode> _allQrCodes = new List<QrCode>();

        public QRListesiPage()
        {
            InitializeComponent();
            // The call is async void, so the constructor does not wait for it; the grid fills
            // later, once the three requests complete.
            LoadDataAsync();
        }

        /// <summary>
        /// The three requests run one after another. A null response or null data for products or
        /// users becomes an empty list, so the codes keep their names as received instead of the
        /// load failing.
        /// </summary>
        private async void LoadDataAsync()
        {
            try
            {
                var prodRes = await ApiService.ExecuteAsync<List<Depo_ve_Üretim_Takip.Models.Product>>(new ApiRequest { Action = "getAll", Table = "products", CompanyId = GlobalSettings.CurrentCompanyId });
                var products = prodRes?.Data ?? new List<Depo_ve_Üretim_Takip.Models.Product>();

                var userRes = await ApiService.ExecuteAsync<List<Depo_ve_Üretim_Takip.Models.User>>(new ApiRequest { Action = "getAll", Table = "users", CompanyId = GlobalSettings.CurrentCompanyId });
                var users = userRes?.Data ?? new List<Depo_ve_Üretim_Takip.Models.User>();

                var qrRes = await ApiService.ExecuteAsync<List<QrCode>>(new ApiRequest { Action = "getAll", Table = "qr_codes", CompanyId = GlobalSettings.CurrentCompanyId });

                // Only a failed qr_codes request shows an error; a failed product or user request
                // passes silently.
                if (qrRes != null && qrRes.Success && qrRes.Data != null)
                {
                    _allQrCodes.Clear();
                    foreach (var qr in qrRes.Data)
                    {
                        // Linear lookup per code. When no product matches, ProductName is left as
                        // it came from the API.
                        var p = products.FirstOrDefault(x => x.Id == qr.ProductId);
                        if (p != null) qr.ProductName = p.Name;

                        var u = users.FirstOrDefault(x => x.Id == qr.UserId);
                        if (u != null) qr.UserName = u.FullName;

                        // The last-action user is looked up in the same users list as the owner.
                        var lu = users.FirstOrDefault(x => x.Id == qr.LastActionUserId);
                        if (lu != null) qr.LastActionUserName = lu.FullName;

                        _allQrCodes.Add(qr);
                    }

                    // Newest first. FilterData keeps this order because Where does not reorder.
                    _allQrCodes = _allQrCodes.OrderByDescending(x => x.CreatedAt).ToList();
                    FilterData();
                }
                else
                {
                    MessageBox.Show("QR Kodlar yüklenemedi: " + qrRes?.Message, "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Veriler yüklenirken hata oluştu: " + ex.Message, "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void FilterData()
        {
            IEnumerable<QrCode> filtered = _allQrCodes;
            // Both sides are lowercased and the input is trimmed, so " ABC " matches a QrData of
            // "xabcx".
            string search = TxtSearch.Text.Trim().ToLower();

            if (!string.IsNullOrEmpty(search))
            {
                filtered = filtered.Where(q => (q.QrData.ToLower().Contains(search) || q.ProductName.ToLower().Contains(search)));
            }

            // The "Tümü" item turns the status filter off. Any other item's text must equal Status
            // exactly.
            if (CmbStatus.SelectedItem is ComboBoxItem selected && selected.Content.ToString() != "Tümü")
            {
                string status = selected.Content.ToString() ?? "";
                filtered = filtered.Where(q => q.Status == status);
            }

            _qrCodes.Clear();
            foreach (var item in filtered)
            {
                _qrCodes.Add(item);
            }
            DgQrCodes.ItemsSource = _qrCodes;
        }

        private void TxtSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            FilterData();
        }

        private void CmbStatus_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Filtering is skipped until the page has loaded, for example when a selection is set
            // while the page is still being built.
            if (IsLoaded) FilterData();
        }

        private void BtnRefresh_Click(object sender, RoutedEventArgs e)
        {
            // Reloads products and users too, so renamed products or users show up as well.
            LoadDataAsync();
        }
    }
}

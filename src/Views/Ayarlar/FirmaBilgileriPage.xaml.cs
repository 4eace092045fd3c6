/*
 * Fills a read-only company page from the API. It first requests the company record for the
 * current company ID, then the company's licenses, and shows only the first license. Loading
 * starts from the constructor without being awaited, so the fields stay empty until each response
 * arrives.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Depo_ve_Üretim_Takip.Models;
using Depo_ve_Üretim_Takip.Services;

namespace Depo_ve_Üretim_Takip.Views.Ayarlar
{
    public partial class FirmaBilgileriPage : Page
    {
        /// <summary>
        /// Holds the last loaded company record. It stays null if the company request fails.
        /// </summary>
        private Company _company;

        public FirmaBilgileriPage()
        {
            InitializeComponent();
            LoadDataAsync();
        }

        private async void LoadDataAsync()
        {
            try
            {
                // Load company details
                var compRes = await ApiService.ExecuteAsync<Company>(new ApiRequest
                {
                    Action = "getById",
                    Table = "companies",
                    Id = GlobalSettings.CurrentCompanyId
                });

                // A failed or empty company response leaves those fields blank but still lets the
                // license request run. An exception in the first request skips the second one.
                if (compRes?.Success == true && compRes.Data != null)
                {
                    _company = compRes.Data;
                    TxtCompanyName.Text = _company.Name;
                    TxtTaxNumber.Text = _company.TaxNumber;
                    TxtEmail.Text = _company.Email;
                    TxtPhone.Text = _company.Phone;
                }

                // Load the first license of the company
                var licRes = await ApiService.ExecuteAsync<System.Collections.Generic.List<License>>(new ApiRequest
                {
                    Action = "getAll",
                    Table = "licenses",
                    CompanyId = GlobalSettings.CurrentCompanyId
                });

                if (licRes?.Success == true && licRes.Data != null)
                {
                    // Only the first returned license is shown. An empty list leaves the license
                    // fields empty.
                    var lic = licRes.Data.FirstOrDefault();
                    if (lic != null)
                    {
                        TxtLicenseKey.Text = lic.LicenseKey;
                        TxtHwid.Text = lic.Hwid;
                        TxtStatus.Text = lic.IsActive ? "Aktif" : "Pasif";
                        // A missing expiry date is shown as open-ended. Otherwise the date is
                        // formatted as a two-digit day, a two-digit month and a four-digit year,
                        // separated by dots.
                        TxtExpiry.Text = lic.ExpiryDate?.ToString("dd.MM.yyyy") ?? "Süresiz";
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Veriler yüklenirken hata oluştu: {ex.Message}", "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}

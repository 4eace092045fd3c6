/*
 * Lists the current company's customers in a grid with a live text filter, and opens modals to
 * add, edit or view customers, or deletes them after a confirmation. The full server list is kept
 * in _allCustomers, and FilterCustomers copies the matching subset into _customers, the collection
 * the grid shows. Every change that succeeds, whether saved in a modal or deleted here, reloads
 * the whole list from the API, which then reapplies the current search text.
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

namespace Depo_ve_Üretim_Takip.Views.Musteri
{
    public partial class MusteriListesiPage : Page
    {
        /// <summary>
        /// The collection bound to the grid; each filter pass clears and refills it, and it is
        /// never replaced.
        /// </summary>
        private ObservableCollection<Models.Customer> _customers = new ObservableCollection<Models.Customer>();
        /// <summary>
        /// Last full list from the API, replaced on each successful load; filtering reads it and
        /// never changes it.
        /// </summary>
        private List<Models.Customer> _allCustomers = new List<Models.Customer>();

        public MusteriListesiPage()
        {
            InitializeComponent();
            LoadDataAsync();
        }

        private async void LoadDataAsync()
        {
            try
            {
                var req = new ApiRequest { Action = "getAll", Table = "customers", CompanyId = GlobalSettings.CurrentCompanyId };
                var res = await ApiService.ExecuteAsync<List<Models.Customer>>(req);
                if (res != null && res.Success && res.Data != null)
                {
                    _allCustomers = res.Data;
                    FilterCustomers();
                }
                else
                {
                    // res may be null here, in which case the message shows with no detail text.
                    MessageBox.Show("Müşteriler yüklenemedi: " + res?.Message, "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Müşteriler yüklenirken hata oluştu: " + ex.Message, "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void TxtSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            FilterCustomers();
        }

        private void FilterCustomers()
        {
            // The query is trimmed and lowercased, and so are each customer's company name and
            // contact person, which makes the match a case-insensitive substring test. Example: "
            // acme " matches "ACME Ltd". A null name field counts as no match, and an empty query
            // shows every customer.
            string q = TxtSearch.Text?.Trim().ToLower() ?? "";
            var filtered = string.IsNullOrEmpty(q) 
                ? _allCustomers 
                : _allCustomers.Where(c => (c.CompanyName?.ToLower().Contains(q) ?? false) || 
                                           (c.ContactPerson?.ToLower().Contains(q) ?? false)).ToList();
            
            _customers.Clear();
            foreach(var c in filtered)
                _customers.Add(c);
                
            DgCustomers.ItemsSource = _customers;
        }

        private void BtnAddCustomer_Click(object sender, RoutedEventArgs e)
        {
            // Opens the modal with no customer; the list reloads only when the dialog returns
            // true.
            var modal = new AddCustomerModal(null) { Owner = Window.GetWindow(this) };
            if (modal.ShowDialog() == true)
            {
                LoadDataAsync();
            }
        }

        private void BtnEdit_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button btn && btn.DataContext is Models.Customer cust)
            {
                // The modal gets the row's own Customer object, and the list is reloaded from the
                // API when the dialog returns true.
                var modal = new AddCustomerModal(cust) { Owner = Window.GetWindow(this) };
                if (modal.ShowDialog() == true)
                {
                    LoadDataAsync();
                }
            }
        }

        private async void BtnDelete_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button btn && btn.DataContext is Models.Customer cust)
            {
                // Nothing is sent unless the user confirms with Yes.
                if (MessageBox.Show($"'{cust.CompanyName}' silinecek. Onaylıyor musunuz?", "Onay", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    // The delete request names only the table and the Id; on success the whole
                    // list is reloaded, and on failure the list is left unchanged.
                    var req = new ApiRequest { Action = "delete", Table = "customers", Id = cust.Id };
                    var res = await ApiService.ExecuteAsync<object>(req);
                    if (res != null && res.Success)
                    {
                        LoadDataAsync();
                    }
                    else
                    {
                        MessageBox.Show("Silme işlemi başarısız: " + res?.Message, "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
        }

        private void BtnDetails_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button btn && btn.DataContext is Models.Customer cust)
            {
                var modal = new Depo_ve_Üretim_Takip.Modals.MusteriDetayModal(cust)
                {
                    Owner = Window.GetWindow(this)
                };
                // The result of the details modal is ignored and no reload follows.
                modal.ShowDialog();
            }
        }
    }
}

/*
 * Lists the current company's orders in a grid and fills each order's customer name from a
 * separately fetched customer list. Each row has buttons to save its status or to open a detail
 * dialog. Loading starts from the constructor without being awaited, so the page appears while
 * both requests are still running. The status button sends whatever Status the bound order
 * currently holds.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Depo_ve_Üretim_Takip.Models;
using Depo_ve_Üretim_Takip.Services;

namespace Depo_ve_Üretim_Takip.Views.Musteri
{
    public partial class SiparisListesiPage : Page
    {
        private ObservableCollection<Order> _orders = new ObservableCollection<Order>();

        public SiparisListesiPage()
        {
            InitializeComponent();
            // Not awaited: the constructor returns before data arrives, and any exception is
            // caught and shown inside LoadDataAsync.
            LoadDataAsync();
        }

        private async void LoadDataAsync()
        {
            try
            {
                var customerResponse = await ApiService.ExecuteAsync<List<Customer>>(new ApiRequest 
                { 
                    Action = "getAll", Table = "customers", CompanyId = GlobalSettings.CurrentCompanyId 
                });
                // A failed or empty customer fetch yields an empty list, so orders still load but
                // keep whatever CustomerName they arrived with.
                var customers = customerResponse?.Data ?? new List<Customer>();

                var response = await ApiService.ExecuteAsync<List<Order>>(new ApiRequest
                {
                    Action = "getAll", Table = "orders", CompanyId = GlobalSettings.CurrentCompanyId
                });

                if (response != null && response.Success && response.Data != null)
                {
                    // Rows are shown oldest first by OrderDate.
                    var mappedOrders = response.Data.OrderBy(o => o.OrderDate).ToList();
                    // Clearing first means a repeated call replaces the rows instead of appending
                    // duplicates.
                    _orders.Clear();
                    foreach (var order in mappedOrders)
                    {
                        // Linear search per order; an order whose CustomerId matches no customer
                        // keeps its existing name.
                        var customer = customers.FirstOrDefault(c => c.Id == order.CustomerId);
                        if (customer != null) order.CustomerName = customer.CompanyName;
                        _orders.Add(order);
                    }
                    // ItemsSource is assigned only on success, so a failed load leaves the grid
                    // unbound.
                    DgOrders.ItemsSource = _orders;
                }
                else
                {
                    // response may be null here; the null Message concatenates as empty, so the
                    // text simply ends after the colon.
                    MessageBox.Show("Siparişler yüklenemedi: " + response?.Message, "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Siparişler yüklenirken hata oluştu: " + ex.Message, "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private async void BtnUpdateStatus_Click(object sender, RoutedEventArgs e)
        {
            // The clicked button's DataContext is the row's Order; clicks whose context is
            // anything else do nothing.
            if (sender is Button btn && btn.DataContext is Order order)
            {
                // Only status and company id go into the update data; no other order field is
                // included.
                var requestData = new
                {
                    status = order.Status,
                    company_id = GlobalSettings.CurrentCompanyId
                };

                var response = await ApiService.ExecuteAsync<object>(new ApiRequest
                {
                    Action = "update",
                    Table = "orders",
                    Id = order.Id,
                    Data = requestData
                });

                if (response != null && response.Success)
                {
                    MessageBox.Show($"Sipariş (ID:{order.Id}) durumu '{order.Status}' olarak güncellendi.", "Başarılı", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else
                {
                    MessageBox.Show("Güncelleme başarısız: " + response?.Message, "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        private void BtnDetails_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button btn && btn.DataContext is Order order)
            {
                var modal = new Depo_ve_Üretim_Takip.Modals.SiparisDetayModal(order);
                // Owning the dialog by the page's window keeps it above that window, and
                // ShowDialog blocks until it closes.
                modal.Owner = Window.GetWindow(this);
                modal.ShowDialog();
            }
        }
    }
}

/*
 * Builds a new order by loading the company's customers and products into two combo boxes and
 * collecting product lines in a grid. On save it creates the order record first, then one
 * order-item record per line using the id the server returned. Lines for the same product are
 * merged by adding their quantities. The order is saved with status "Beklemede" and a zero total.
 * Items are posted one at a time, and the first failure stops the loop, leaving the order and any
 * earlier items stored.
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
    public partial class SiparisOlusturPage : Page
    {
        private ObservableCollection<Customer> _customers = new ObservableCollection<Customer>();
        private ObservableCollection<Product> _products = new ObservableCollection<Product>();
        private ObservableCollection<OrderItem> _orderItems = new ObservableCollection<OrderItem>();

        public SiparisOlusturPage()
        {
            InitializeComponent();
            // Not awaited; the grid is bound right away to the still-empty item collection, which
            // stays the same instance for the page's life so later Add, Remove and Clear show up
            // directly.
            LoadDataAsync();
            DgOrderItems.ItemsSource = _orderItems;
        }

        private async void LoadDataAsync()
        {
            try
            {
                var custResponse = await ApiService.ExecuteAsync<List<Customer>>(new ApiRequest { Action = "getAll", Table = "customers", CompanyId = GlobalSettings.CurrentCompanyId });
                // A failed fetch leaves the combo box bound to an empty collection without any
                // message; only exceptions reach the message box.
                if (custResponse != null && custResponse.Success && custResponse.Data != null)
                {
                    foreach (var c in custResponse.Data) _customers.Add(c);
                }
                CmbCustomers.ItemsSource = _customers;

                var prodResponse = await ApiService.ExecuteAsync<List<Product>>(new ApiRequest { Action = "getAll", Table = "products", CompanyId = GlobalSettings.CurrentCompanyId });
                if (prodResponse != null && prodResponse.Success && prodResponse.Data != null)
                {
                    foreach (var p in prodResponse.Data) _products.Add(p);
                }
                CmbProducts.ItemsSource = _products;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Veriler yüklenirken hata oluştu: " + ex.Message, "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void BtnAddItem_Click(object sender, RoutedEventArgs e)
        {
            var selectedProduct = CmbProducts.SelectedItem as Product;
            if (selectedProduct == null)
            {
                MessageBox.Show("Lütfen bir ürün seçin.", "Uyarı", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Commas become dots before an invariant-culture parse, so "2,5" and "2.5" both give
            // 2.5, while "1,000" becomes "1.000" and gives 1. Zero and negative amounts are
            // rejected.
            if (!decimal.TryParse(TxtQuantity.Text.Replace(',', '.'), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out decimal qty) || qty <= 0)
            {
                MessageBox.Show("Lütfen geçerli bir miktar girin.", "Uyarı", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Lines are matched by ProductId, so adding a product already listed grows that line,
            // e.g. 2 then 3 gives one line of 5.
            var existingItem = _orderItems.FirstOrDefault(i => i.ProductId == selectedProduct.Id);
            if (existingItem != null)
            {
                existingItem.Quantity += qty;
                // The collection raises no event for a changed Quantity, so the grid is redrawn
                // explicitly to show the new amount.
                DgOrderItems.Items.Refresh();
            }
            else
            {
                _orderItems.Add(new OrderItem
                {
                    ProductId = selectedProduct.Id,
                    ProductName = selectedProduct.Name,
                    Quantity = qty
                });
            }

            // Resets the inputs for the next line: quantity back to 1 and no product selected.
            TxtQuantity.Text = "1";
            CmbProducts.SelectedItem = null;
        }

        private void BtnRemoveItem_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button btn && btn.DataContext is OrderItem item)
            {
                _orderItems.Remove(item);
            }
        }

        private async void BtnSaveOrder_Click(object sender, RoutedEventArgs e)
        {
            var selectedCustomer = CmbCustomers.SelectedItem as Customer;
            if (selectedCustomer == null)
            {
                MessageBox.Show("Lütfen siparişi veren müşteriyi seçin.", "Uyarı", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if (_orderItems.Count == 0)
            {
                MessageBox.Show("Lütfen siparişe en az bir ürün ekleyin.", "Uyarı", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            var newOrder = new
            {
                customer_id = selectedCustomer.Id,
                status = "Beklemede",
                total_amount = 0.0m,
                company_id = GlobalSettings.CurrentCompanyId
            };

            var orderResponse = await ApiService.ExecuteAsync<Order>(new ApiRequest
            {
                Action = "create",
                Table = "orders",
                Data = newOrder
            });

            if (orderResponse != null && orderResponse.Success && orderResponse.Data != null)
            {
                // The server-assigned id links every item row to this order.
                int newOrderId = orderResponse.Data.Id;
                
                // One request per line, in grid order, each awaited before the next.
                foreach (var item in _orderItems)
                {
                    var newItem = new
                    {
                        order_id = newOrderId,
                        product_id = item.ProductId,
                        quantity = item.Quantity,
                        company_id = GlobalSettings.CurrentCompanyId
                    };
                    var itemResponse = await ApiService.ExecuteAsync<object>(new ApiRequest { Action = "create", Table = "order_items", Data = newItem });
                    // On the first failed line the handler returns, so the order and earlier lines
                    // stay saved and the form keeps its customer and lines.
                    if (itemResponse == null || !itemResponse.Success)
                    {
                        MessageBox.Show($"Sipariş #{newOrderId} oluşturuldu ancak ürün satırı kaydedilemedi ({item.ProductName}): {itemResponse?.Message}", "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }
                }

                // After all lines succeed, the customer selection and line list are cleared; the
                // loaded products stay.
                MessageBox.Show("Sipariş başarıyla oluşturuldu.", "Başarılı", MessageBoxButton.OK, MessageBoxImage.Information);
                CmbCustomers.SelectedItem = null;
                _orderItems.Clear();
            }
            else
            {
                // If the order itself was not created, no item requests are sent.
                MessageBox.Show("Sipariş kaydedilirken hata: " + orderResponse?.Message, "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}

/*
 * Shows a live list of the current company's active orders as expandable cards with scan progress,
 * reloading them from the API when the page is created and on every timer tick. The API's raw
 * order and item models are turned into TrackingOrder objects whose totals are the sums of their
 * item lines. Each card's open or closed state lives only in a private flag on its TrackingOrder.
 * The list is rebuilt from scratch on each reload, so the page carries the open cards across by
 * order Id. Both a reload and a header click reset the ItemsControl's source so the cards are
 * redrawn with their current progress and panel visibility.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Text.Json.Serialization;
using Depo_ve_Üretim_Takip.Models;
using Depo_ve_Üretim_Takip.Services;

namespace Depo_ve_Üretim_Takip.Views.Musteri
{
    /// <summary>
    /// An Order with summed quantities and an expand flag for one card; ToggleExpand changes only
    /// the private flag and raises no notification, so the page redraws the list after calling it.
    /// </summary>
    public class TrackingOrder : Order
    {
        private bool _isExpanded = false;

        public decimal TotalScanned { get; set; }
        public decimal TotalOrdered { get; set; }
        
        public double ProgressPercent
        {
            get
            {
                // A zero or negative total returns 0 before dividing, which also covers an order
                // with no items, whose sums are both 0, so decimal division by zero never happens
                // here.
                if (TotalOrdered <= 0) return 0;
                // Example: 30 scanned of 40 ordered gives 75; 50 of 40 gives 125, which the next
                // line caps at 100 so over-scanning never overfills the bar.
                var percent = (double)(TotalScanned / TotalOrdered) * 100;
                return percent > 100 ? 100 : percent;
            }
        }
        /// <summary>
        /// Both figures are formatted with no decimal places, so fractional quantities show
        /// rounded.
        /// </summary>
        public string ProgressText => $"{TotalScanned:0} / {TotalOrdered:0}";

        public string ArrowIcon => _isExpanded ? "\uE70E" : "\uE70D"; // Up / Down
        public Visibility ItemsPanelVisibility => _isExpanded ? Visibility.Visible : Visibility.Collapsed;

        public void ToggleExpand()
        {
            _isExpanded = !_isExpanded;
        }
    }

    // API'den gelen ham veri modeli
    public class ActiveOrderApiModel
    {
        [JsonPropertyName("id")] public int Id { get; set; }
        [JsonPropertyName("customer_id")] public int CustomerId { get; set; }
        [JsonPropertyName("customer_name")] public string CustomerName { get; set; } = "";
        [JsonPropertyName("order_date")] public string OrderDate { get; set; } = "";
        [JsonPropertyName("status")] public string Status { get; set; } = "";
        [JsonPropertyName("items")] public List<ActiveOrderItemModel> Items { get; set; } = new();
    }

    public class ActiveOrderItemModel
    {
        [JsonPropertyName("id")] public int Id { get; set; }
        [JsonPropertyName("product_id")] public int ProductId { get; set; }
        [JsonPropertyName("product_code")] public string ProductCode { get; set; } = "";
        [JsonPropertyName("product_name")] public string ProductName { get; set; } = "";
        [JsonPropertyName("quantity")] public decimal Quantity { get; set; }
        [JsonPropertyName("scanned_quantity")] public decimal ScannedQuantity { get; set; }

        // ProgressBar binding'leri
        public decimal ProgressMaximum => Quantity > 0 ? Quantity : 1;
        /// <summary>
        /// Caps the bar at the ordered quantity, e.g. 7 scanned of 5 shows 5; the maximum above
        /// falls back to 1 when the quantity is 0 so the bar still has a range.
        /// </summary>
        public decimal ProgressValue   => ScannedQuantity > Quantity ? Quantity : ScannedQuantity;
    }

    public partial class AnlikSiparisTakibiPage : Page
    {
        /// <summary>
        /// Kept for the page's lifetime and used as the ItemsControl's source; its contents are
        /// replaced on every successful load.
        /// </summary>
        private ObservableCollection<TrackingOrder> _activeOrders = new();
        private readonly System.Windows.Threading.DispatcherTimer _refreshTimer = new();

        public AnlikSiparisTakibiPage()
        {
            InitializeComponent();
            // LoadDataAsync returns at its first await, so the constructor goes on to set up the
            // timer while the first request is still running.
            LoadDataAsync();
            
            // Her 10 saniyede bir verileri hafifçe kontrol et
            _refreshTimer.Interval = TimeSpan.FromSeconds(10);
            // A DispatcherTimer ticks on the UI thread, so each reload can touch _activeOrders and
            // IcOrders directly.
            _refreshTimer.Tick += (_, _) => LoadDataAsync();
            _refreshTimer.Start();
        }

        /// <summary>
        /// async void so the constructor and the timer can both start it; any exception, or a
        /// failed or empty response, leaves the current cards as they are.
        /// </summary>
        private async void LoadDataAsync()
        {
            try
            {
                var req = new ApiRequest { Action = "shipment_operations", Data = new { op = "get_active_orders_with_items", companyId = GlobalSettings.CurrentCompanyId } };
                var response = await ApiService.ExecuteAsync<List<ActiveOrderApiModel>>(req);
                
                if (response != null && response.Success && response.Data != null)
                {
                    // Önceki genişletme ve açık sipariş ID durumlarını hatırlayalım ki veri yenilendiğinde kapanmasın
                    var previouslyExpanded = _activeOrders.Where(o => o.ItemsPanelVisibility == Visibility.Visible).Select(o => o.Id).ToHashSet();
                    // The expanded flag is private, so the Id set taken just above reads it back
                    // through ItemsPanelVisibility; after the clear, orders no longer returned
                    // disappear, and new orders start collapsed.
                    _activeOrders.Clear();
                    foreach (var order in response.Data)
                    {
                        // Order totals are sums over the item lines; an order with no items gets 0
                        // for both, which ProgressPercent shows as 0.
                        var totalOrdered = order.Items.Sum(i => i.Quantity);
                        var totalScanned = order.Items.Sum(i => i.ScannedQuantity);

                        var items = order.Items.Select(i => new Models.OrderItem 
                        { 
                            Id = i.Id,
                            ProductId = i.ProductId,
                            ProductCode = i.ProductCode,
                            ProductName = i.ProductName,
                            Quantity = i.Quantity,
                            ScannedQuantity = i.ScannedQuantity
                        }).ToList();

                        // If the date text does not parse, dt stays DateTime.MinValue and the
                        // order is still shown.
                        DateTime.TryParse(order.OrderDate, out DateTime dt);

                        var trackingOrder = new TrackingOrder
                        {
                            Id = order.Id,
                            CustomerId = order.CustomerId,
                            CustomerName = order.CustomerName,
                            OrderDate = dt,
                            Status = order.Status,
                            Items = items,
                            TotalOrdered = totalOrdered,
                            TotalScanned = totalScanned
                        };

                        // Açık olan kartı tekrar açık gönder
                        if (previouslyExpanded.Contains(order.Id))
                        {
                            trackingOrder.ToggleExpand();
                        }

                        _activeOrders.Add(trackingOrder);
                    }

                    // Görsel ilerleme çubuğu ile genişleme panelini beraber güncelle
                    IcOrders.ItemsSource = null;
                    // Assigning the same collection again only takes effect after the null step,
                    // which makes every card be regenerated and re-read its properties.
                    IcOrders.ItemsSource = _activeOrders;
                }
            }
            catch (Exception)
            {
            }
        }

        private void CardHeader_Click(object sender, MouseButtonEventArgs e)
        {
            // The header's DataContext is the card's TrackingOrder; clicks on anything else are
            // ignored.
            if (sender is FrameworkElement element && element.DataContext is TrackingOrder order)
            {
                order.ToggleExpand();
                
                // UI'ı yenile
                IcOrders.ItemsSource = null;
                IcOrders.ItemsSource = _activeOrders;
            }
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            // Stops the reloads once the page is unloaded, so the timer no longer calls back into
            // it.
            _refreshTimer.Stop();
        }
    }
}

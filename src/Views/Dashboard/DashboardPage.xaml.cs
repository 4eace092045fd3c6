/*
 * Fills the dashboard with a welcome line and with counts of customers, open orders, products and
 * QR codes, plus lists of active orders and recent QR codes. Page_Loaded starts LoadDataAsync
 * without awaiting it. The four API requests then run one after another, and each updates its
 * cards as soon as it returns. Any exception ends the load in the catch, so cards filled before
 * the failure keep their new values and later cards keep what they already showed.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Depo_ve_Üretim_Takip.Services;

namespace Depo_ve_Üretim_Takip.Views.Dashboard;

public partial class DashboardPage : Page
{
    public DashboardPage()
    {
        InitializeComponent();
    }

    private void Page_Loaded(object sender, RoutedEventArgs e)
    {
        TxtWelcome.Text = $"Hoş geldiniz, {GlobalSettings.CurrentUserName}.";
        _ = LoadDataAsync();
    }

    private async Task LoadDataAsync()
    {
        try
        {
            // Müşteri sayısı
            var custResp = await ApiService.ExecuteAsync<System.Collections.Generic.List<Models.Customer>>(new ApiRequest
            {
                Action = "getAll",
                Table = "customers",
                CompanyId = GlobalSettings.CurrentCompanyId
            });
            // A null response or null Data shows 0 instead of throwing.
            TxtCustomerCount.Text = (custResp?.Data?.Count ?? 0).ToString();

            // Açık siparişler
            var ordResp = await ApiService.ExecuteAsync<System.Collections.Generic.List<Models.Order>>(new ApiRequest
            {
                Action = "getAll",
                Table = "orders",
                CompanyId = GlobalSettings.CurrentCompanyId
            });
            var orders = ordResp?.Data ?? new System.Collections.Generic.List<Models.Order>();
            // An order is open when its status is anything other than Tamamlandı or İptal. Open
            // orders are sorted newest OrderDate first, and the active list below keeps that
            // order.
            var openOrders = orders
                .Where(o => o.Status != "Tamamlandı" && o.Status != "İptal")
                .OrderByDescending(o => o.OrderDate)
                .ToList();
            TxtOpenOrderCount.Text = openOrders.Count.ToString();

            // Müşteri adlarını doldur
            var customers = custResp?.Data ?? new System.Collections.Generic.List<Models.Customer>();
            foreach (var o in openOrders)
            {
                // The first customer with a matching Id wins. An order with no match keeps
                // whatever CustomerName it already had.
                var cust = customers.FirstOrDefault(x => x.Id == o.CustomerId);
                if (cust != null) o.CustomerName = cust.CompanyName;
            }

            // Aktif siparişler
            var activeOrders = openOrders.Where(o => o.Status == "Yükleniyor" || o.Status == "Sevkiyata Hazır").ToList();
            // Only orders in Yükleniyor or Sevkiyata Hazır status are listed, still newest first.
            // The empty-state text appears when none qualify.
            LstActiveOrders.ItemsSource = activeOrders;
            TxtNoActiveOrders.Visibility = activeOrders.Any()
                ? System.Windows.Visibility.Collapsed
                : System.Windows.Visibility.Visible;

            // Ürün sayısı
            var prdResp = await ApiService.ExecuteAsync<System.Collections.Generic.List<Models.Product>>(new ApiRequest
            {
                Action = "getAll",
                Table = "products",
                CompanyId = GlobalSettings.CurrentCompanyId
            });
            // Products flagged IsDeleted are left out of the count.
            TxtProductCount.Text = (prdResp?.Data?.Count(x => !x.IsDeleted) ?? 0).ToString();

            // QR kodları
            var qrResp = await ApiService.ExecuteAsync<System.Collections.Generic.List<Models.QrCode>>(new ApiRequest
            {
                Action = "getAll",
                Table = "qr_codes",
                CompanyId = GlobalSettings.CurrentCompanyId
            });
            var qrs = qrResp?.Data ?? new System.Collections.Generic.List<Models.QrCode>();
            TxtQrCount.Text = qrs.Count.ToString();
            // The count above covers all QR codes, while this list shows only the 10 with the
            // latest CreatedAt.
            LstRecentQr.ItemsSource = qrs
                .OrderByDescending(q => q.CreatedAt)
                .Take(10)
                .ToList();
        }
        catch (Exception ex)
        {
            // Hata durumunda kartlar olduğu gibi kalır
            System.Diagnostics.Debug.WriteLine($"Dashboard load error: {ex.Message}");
        }
    }
}

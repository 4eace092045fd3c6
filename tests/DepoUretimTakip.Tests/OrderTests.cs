/*
 * Runs the app's customer and order flows against the stub API and checks that what the pages send
 * comes back in the shapes their models read. Each test first calls StubApi.NewCompany, so the
 * single and empty checks count only that test's rows on the shared server. Data is built through
 * shared helpers: CustomerData for customer fields, ProductTests.AddProduct for products and
 * CreateOrder for an order with its lines. Reads go through StubApi.All or through the
 * "shipment_operations" action, whose inner data names the operation to run.
 */
using Depo_ve_Üretim_Takip;
using Depo_ve_Üretim_Takip.Modals;
using Depo_ve_Üretim_Takip.Models;
using Depo_ve_Üretim_Takip.Services;
using Depo_ve_Üretim_Takip.Views.Musteri;

namespace DepoUretimTakip.Tests;

// Müşteri Listesi, Sipariş Oluştur, Sipariş Listesi and its details, Anlık Sipariş Takibi.
[Collection("api")]
public class OrderTests
{
    /// <summary>
    /// Keys are snake_case, as the customers table takes them. company_id is read when the object
    /// is built, so this must run after NewCompany for the row to land in the test's company.
    /// </summary>
    private static object CustomerData(string name) => new
    {
        company_name = name, contact_person = "Ali Veli", phone = "0212 555 00 00", email = "ali@yildiz.com.tr", address = "İstanbul",
        company_id = GlobalSettings.CurrentCompanyId
    };

    [Fact]
    public async Task Customer_is_added_edited_and_deleted()
    {
        StubApi.NewCompany();
        // AddCustomerModal.BtnSave_Click, new and edit
        await StubApi.Create<object>("customers", CustomerData("Yıldız Ltd."));
        // The id is taken from the listed row, because the result of Create is ignored.
        var customer = Assert.Single(await StubApi.All<Customer>("customers"));
        Assert.Equal(("Yıldız Ltd.", "Ali Veli", "ali@yildiz.com.tr", "İstanbul"), (customer.CompanyName, customer.ContactPerson, customer.Email, customer.Address));

        // The update resends the whole field set with only the name changed, and the test expects
        // the same single row back, renamed, not a second row.
        await StubApi.Data<object>(new ApiRequest { Action = "update", Table = "customers", Id = customer.Id, Data = CustomerData("Yıldız A.Ş.") });
        Assert.Equal("Yıldız A.Ş.", Assert.Single(await StubApi.All<Customer>("customers")).CompanyName);

        // MusteriListesiPage.BtnDelete_Click
        await StubApi.Data<object>(new ApiRequest { Action = "delete", Table = "customers", Id = customer.Id });
        Assert.Empty(await StubApi.All<Customer>("customers"));
        // ExecuteAsync is called directly because StubApi.Data would assert success. A second
        // delete of an id that is already gone must report Success as false.
        var again = await ApiService.ExecuteAsync<object>(new ApiRequest { Action = "delete", Table = "customers", Id = customer.Id });
        Assert.False(again?.Success);
    }

    // SiparisOlusturPage.BtnSaveOrder_Click
    private static async Task<Order> CreateOrder(int customerId, params (int productId, decimal quantity)[] items)
    {
        // Every order starts as "Beklemede" with a zero total, and nothing here works the total
        // out from the items.
        var order = await StubApi.Create<Order>("orders", new { customer_id = customerId, status = "Beklemede", total_amount = 0.0m, company_id = GlobalSettings.CurrentCompanyId });
        // Each (productId, quantity) pair becomes one order_items row that points at the new
        // order's id, so the order has to exist first. With no pairs, the order has no lines.
        foreach (var (productId, quantity) in items)
        {
            await StubApi.Create<object>("order_items", new { order_id = order.Id, product_id = productId, quantity, company_id = GlobalSettings.CurrentCompanyId });
        }
        return order;
    }

    [Fact]
    public async Task Order_is_created_with_its_items_its_status_changed_and_its_items_shown()
    {
        StubApi.NewCompany();
        var customer = await StubApi.Create<Customer>("customers", CustomerData("Yıldız Ltd."));
        var kova = await ProductTests.AddProduct("Kova");
        var boya = await ProductTests.AddProduct("Boya");
        // One whole and one fractional quantity (5 and 2.5), so the check at the end also covers
        // decimals surviving the round trip.
        var created = await CreateOrder(customer.Id, (kova.Id, 5m), (boya.Id, 2.5m));

        var order = Assert.Single(await StubApi.All<Order>("orders"));
        Assert.Equal((created.Id, customer.Id, "Beklemede", DateTime.Today), (order.Id, order.CustomerId, order.Status, order.OrderDate.Date));

        // SiparisListesiPage.BtnUpdateStatus_Click
        await StubApi.Data<object>(new ApiRequest { Action = "update", Table = "orders", Id = order.Id, Data = new { status = "Sevkiyata Hazır", company_id = GlobalSettings.CurrentCompanyId } });
        Assert.Equal("Sevkiyata Hazır", Assert.Single(await StubApi.All<Order>("orders")).Status);

        // SiparisDetayModal.LoadDataAsync
        var details = await StubApi.Data<ShipmentDetailsResponse>(new ApiRequest { Action = "shipment_operations", Data = new { action = "get_shipment_details", id = order.Id } });
        // The detail lines are expected in insertion order, each with the code AddProduct builds:
        // "PRD-" followed by the name.
        Assert.Equal(new[] { ("PRD-Kova", "Kova", 5m), ("PRD-Boya", "Boya", 2.5m) }, details.Data.Select(i => (i.ProductCode, i.ProductName, i.Quantity)));
    }

    [Fact]
    public async Task Live_tracking_lists_open_orders_with_their_items_and_progress()
    {
        StubApi.NewCompany();
        var customer = await StubApi.Create<Customer>("customers", CustomerData("Yıldız Ltd."));
        var kova = await ProductTests.AddProduct("Kova");
        var open = await CreateOrder(customer.Id, (kova.Id, 8m));
        var done = await CreateOrder(customer.Id, (kova.Id, 1m));
        // Moving the second order to "Tamamlandı" should drop it from live tracking, so only
        // "open" may come back.
        await StubApi.Data<object>(new ApiRequest { Action = "update", Table = "orders", Id = done.Id, Data = new { status = "Tamamlandı", company_id = GlobalSettings.CurrentCompanyId } });
        // First() is expected to return the open order's line because it was created first. The
        // assertion on a scanned quantity of 3 depends on that.
        var item = (await StubApi.All<OrderItem>("order_items")).First();
        await StubApi.Data<object>(new ApiRequest { Action = "update", Table = "order_items", Id = item.Id, Data = new { scanned_quantity = 3m } });

        // AnlikSiparisTakibiPage.LoadDataAsync
        var orders = await StubApi.Data<List<ActiveOrderApiModel>>(new ApiRequest
        {
            Action = "shipment_operations",
            Data = new { op = "get_active_orders_with_items", companyId = GlobalSettings.CurrentCompanyId }
        });

        var order = Assert.Single(orders);
        Assert.Equal((open.Id, customer.Id, "Yıldız Ltd.", "Beklemede"), (order.Id, order.CustomerId, order.CustomerName, order.Status));
        // In this model OrderDate is a string, so it is parsed before its day is compared.
        Assert.True(DateTime.TryParse(order.OrderDate, out var date) && date.Date == DateTime.Today);
        var line = Assert.Single(order.Items);
        Assert.Equal((kova.Id, "PRD-Kova", "Kova", 8m, 3m), (line.ProductId, line.ProductCode, line.ProductName, line.Quantity, line.ScannedQuantity));
        // The progress bar values are expected to mirror the ordered and scanned quantities: 8 and
        // 3 here.
        Assert.Equal((8m, 3m), (line.ProgressMaximum, line.ProgressValue));
    }
}

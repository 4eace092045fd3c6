/*
 * Covers labels, which are qr_codes rows, and the production and stock checks built on them. A
 * label's status decides whether it counts: "Stoğa Eklendi" and "Üretimde" count as stock or
 * material, while "Boşta" does not. Label, Check and Correct read GlobalSettings when they are
 * called, so a test sets its company (and, where needed, its user through LoggedInUser) before
 * calling them. The raw-material check multiplies a dependency's consumption by quantity and label
 * count, and a stock correction sends the target count and expects an OUT or IN movement for the
 * difference.
 */
using Depo_ve_Üretim_Takip;
using Depo_ve_Üretim_Takip.Models;
using Depo_ve_Üretim_Takip.Services;
using Depo_ve_Üretim_Takip.Views.Uretim;

namespace DepoUretimTakip.Tests;

// Etiket Yazdır, Etiketler, QR Listesi, Üretimde Olanlar, Üretim Raporu, Stok Durumu, Stok Düzeltme, Stok Raporu.
[Collection("api")]
public class ProductionTests
{
    /// <summary>
    /// Creates a user and makes it the current one. Label and Correct copy CurrentUserId at call
    /// time, so this must run before them. NewCompany resets the current user to 0.
    /// </summary>
    private static async Task<int> LoggedInUser(string fullName)
    {
        var user = await StubApi.Create<User>("users", new { company_id = GlobalSettings.CurrentCompanyId, full_name = fullName, username = "u", password_hash = "p", role = "staff", page_permissions = "[]", android_permissions = "[]" });
        GlobalSettings.CurrentUserId = user.Id;
        GlobalSettings.CurrentUserName = user.FullName;
        return user.Id;
    }

    // EtiketYazdirPage.BtnPrint_Click: the qr_codes record of one label
    internal static Task<QrCode> Label(int productId, decimal quantity, string status, int? slotId = null) =>
        StubApi.Create<QrCode>("qr_codes", new
        {
            company_id = GlobalSettings.CurrentCompanyId, qr_data = $"qr-{Guid.NewGuid():N}", product_id = productId, quantity, status,
            user_id = GlobalSettings.CurrentUserId, warehouse_slot_id = slotId
        });

    // EtiketYazdirPage.BtnPrint_Click, step 1
    private static Task<CheckDependenciesResult> Check(int productId, decimal quantity, int printCount) =>
        StubApi.Data<CheckDependenciesResult>(new ApiRequest
        {
            Action = "check_dependencies",
            Data = new { product_id = productId, quantity, print_count = printCount, company_id = GlobalSettings.CurrentCompanyId }
        });

    [Fact]
    public async Task Raw_material_check_counts_only_stocked_material_against_quantity_times_labels()
    {
        StubApi.NewCompany();
        var material = await ProductTests.AddProduct("Plastik Granül");
        var product = await ProductTests.AddProduct("Kova", 1, new ProductDependency { MaterialProductId = material.Id, ConsumedQuantity = 2 });
        // Only this 10 counts as available material. The 50 below is "Boşta" and is left out.
        await Label(material.Id, 10, "Stoğa Eklendi");
        await Label(material.Id, 50, "Boşta");

        // Needed is 2 consumed × 2 quantity × 2 labels = 8. That is within the 10 available, so
        // printing is allowed.
        var enough = await Check(product.Id, 2, 2);
        Assert.True(enough.CanPrint);
        Assert.Empty(enough.Shortages);

        // Needed is 2 × 2 × 3 = 12 against 10 available, so the check expects a shortage of 2 and
        // no printing.
        var shortage = await Check(product.Id, 2, 3);
        Assert.False(shortage.CanPrint);
        var missing = Assert.Single(shortage.Shortages);
        Assert.Equal(("Plastik Granül", 12m, 10m, 2m), (missing.MaterialName, missing.Needed, missing.Available, missing.Shortage));

        // The material has no dependencies of its own, so even a large quantity can be printed.
        Assert.True((await Check(material.Id, 100, 5)).CanPrint);
    }

    [Fact]
    public async Task Printed_label_keeps_its_slot_and_user_fills_the_slot_and_records_production()
    {
        StubApi.NewCompany();
        int userId = await LoggedInUser("Ayşe Yılmaz");
        var product = await ProductTests.AddProduct("Kova");
        await WarehouseTests.AddWarehouse("Depo A", 2);
        // The first free slot of the two-slot warehouse just created.
        var slot = (await StubApi.All<SlotDisplayItem>("warehouse_slots")).First(s => !s.IsFull);

        // EtiketYazdirPage.BtnPrint_Click: production record, product link, label
        await StubApi.Create<object>("production_records", new { company_id = GlobalSettings.CurrentCompanyId, product_id = product.Id, produced_quantity = 24m, user_id = userId });
        await StubApi.Create<object>("warehouseproducts", new { warehouse_id = slot.WarehouseId, product_id = product.Id, company_id = GlobalSettings.CurrentCompanyId });
        // Giving the label a slot id is expected to mark that slot full, as checked below.
        var label = await Label(product.Id, 12, "Boşta", slot.Id);

        var qr = Assert.Single(await StubApi.All<QrCode>("qr_codes"));
        Assert.Equal((label.QrData, slot.Id, userId, "Boşta", 12m), (qr.QrData, qr.WarehouseSlotId, qr.UserId, qr.Status, qr.Quantity));
        Assert.True((await StubApi.All<SlotDisplayItem>("warehouse_slots")).Single(s => s.Id == slot.Id).IsFull);
        Assert.Equal(product.Id, Assert.Single(await StubApi.All<WarehouseProduct>("warehouseproducts")).ProductId);

        // UretimRaporuPage: today's records with quantity and user
        var record = Assert.Single(await StubApi.All<ProductionRecord>("production_records"));
        // The record is expected to be stamped with today's date, the produced 24 and the current
        // user's id.
        Assert.Equal((product.Id, 24m, (int?)userId, DateTime.Today), (record.ProductId, record.ProducedQuantity, record.UserId, record.ProductionDate.Date));
    }

    [Fact]
    public async Task Labels_in_production_are_listed_with_product_and_warehouse()
    {
        StubApi.NewCompany();
        var product = await ProductTests.AddProduct("Kova");
        await WarehouseTests.AddWarehouse("Depo A", 1);
        var slot = Assert.Single(await StubApi.All<WarehouseSlot>("warehouse_slots"));
        var taken = await Label(product.Id, 7.5m, "Boşta", slot.Id);
        // This label has no slot and is already in stock, so it must not be listed among the
        // production items.
        await Label(product.Id, 3, "Stoğa Eklendi");
        // Only the slotted label is moved to "Üretimde", so it alone should come back, with its
        // warehouse name resolved through the slot.
        await StubApi.Data<object>(new ApiRequest { Action = "update", Table = "qr_codes", Id = taken.Id, Data = new { status = "Üretimde", companyId = GlobalSettings.CurrentCompanyId } });

        // UretimdeOlanlarPage.LoadDataAsync
        var items = await StubApi.Data<List<UretimdekiItem>>(new ApiRequest { Action = "get_production_items", Data = new { companyId = GlobalSettings.CurrentCompanyId } });

        var item = Assert.Single(items);
        Assert.Equal((taken.QrData, "Kova", 7.5m, "Depo A"), (item.QrData, item.ProductName, item.Quantity, item.WarehouseName));
    }

    // StokDurumuPage and StokDuzeltmePage: stock is "Stoğa Eklendi" + "Üretimde" labels
    private static async Task<decimal> CountedStock(int productId) => (await StubApi.All<QrCode>("qr_codes"))
        .Where(q => q.ProductId == productId && (q.Status == "Stoğa Eklendi" || q.Status == "Üretimde")).Sum(q => q.Quantity);

    /// <summary>
    /// Sends the counted target quantity, not a difference. The server is expected to work out the
    /// change and write a matching movement.
    /// </summary>
    private static Task Correct(int productId, decimal newQuantity, string description) =>
        StubApi.Data<object>(new ApiRequest
        {
            Action = "stok_sayim_duzelt",
            Data = new { companyId = GlobalSettings.CurrentCompanyId, productId, newQuantity, description, userId = GlobalSettings.CurrentUserId }
        });

    [Fact]
    public async Task Stock_correction_brings_the_counted_stock_to_the_new_quantity_and_writes_the_movement()
    {
        StubApi.NewCompany();
        await LoggedInUser("Ömer Işık");
        var product = await ProductTests.AddProduct("Kova");
        await Label(product.Id, 5, "Stoğa Eklendi");
        await Label(product.Id, 3, "Üretimde");
        await Label(product.Id, 4, "Boşta");
        // 5 + 3 = 8. The 4 on the "Boşta" label is left out.
        Assert.Equal(8m, await CountedStock(product.Id));

        // 8 → 6 should write an OUT movement of 2.
        await Correct(product.Id, 6, "Sayımda eksik çıktı");
        Assert.Equal(6m, await CountedStock(product.Id));

        // 6 → 10 should write an IN movement of 4.
        await Correct(product.Id, 10, "Sayım fazlası");
        Assert.Equal(10m, await CountedStock(product.Id));

        // StokRaporuPage: today's movements
        var movements = (await StubApi.All<StockMovement>("stock_movements")).Where(m => m.MovementDate >= DateTime.Today).OrderBy(m => m.Id).ToList();
        // Ordering by Id puts the two movements in the order they were written.
        Assert.Equal(new[] { ("OUT", 2m, "Sayımda eksik çıktı"), ("IN", 4m, "Sayım fazlası") }, movements.Select(m => (m.MovementType, m.Quantity, m.Description)));
        // Each movement is expected to carry the product name and the name of the user set by
        // LoggedInUser.
        Assert.All(movements, m => Assert.Equal(("Kova", "Ömer Işık", product.Id), (m.ProductName, m.UserName, m.ProductId)));
    }
}

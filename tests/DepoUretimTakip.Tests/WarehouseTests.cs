using System.Text.Json;
using Depo_ve_Üretim_Takip;
using Depo_ve_Üretim_Takip.Models;
using Depo_ve_Üretim_Takip.Services;

namespace DepoUretimTakip.Tests;

// Depo Ayarları, Depo Yönetimi (toplu taşıma), Depo Raporları.
[Collection("api")]
public class WarehouseTests
{
    // AddWarehouseModal.BtnSave_Click: the warehouse, its slots and its product links
    internal static async Task<int> AddWarehouse(string name, int slotCount, params int[] productIds)
    {
        var created = await StubApi.Data<JsonElement>(new ApiRequest
        {
            Action = "create", Table = "warehouses",
            Data = new { name, id = (int?)null, slotCount, companyId = GlobalSettings.CurrentCompanyId }
        });
        int warehouseId = created.GetProperty("id").GetInt32();
        for (int n = 1; n <= slotCount; n++)
        {
            await StubApi.Create<object>("warehouse_slots", new { warehouseId, slotNumber = n, currentStock = 0, isInLossStock = false, companyId = GlobalSettings.CurrentCompanyId });
        }
        foreach (int productId in productIds)
        {
            await StubApi.Create<object>("warehouseproducts", new { warehouseId, productId, companyId = GlobalSettings.CurrentCompanyId });
        }
        return warehouseId;
    }

    [Fact]
    public async Task Created_warehouse_comes_back_with_its_id_slots_and_product_links()
    {
        StubApi.NewCompany();
        var product = await ProductTests.AddProduct("Kova");
        int first = await AddWarehouse("Depo A", 0);
        int id = await AddWarehouse("Depo B", 3, product.Id);

        Assert.NotEqual(first, id);
        var warehouse = Assert.Single(await StubApi.All<Warehouse>("warehouses"), w => w.Id == id);
        Assert.Equal(("Depo B", 3), (warehouse.Name, warehouse.SlotCount));
        var slots = (await StubApi.All<WarehouseSlot>("warehouse_slots")).Where(s => s.WarehouseId == id).ToList();
        Assert.Equal(new[] { 1, 2, 3 }, slots.Select(s => s.SlotNumber));
        Assert.All(slots, s => Assert.False(s.IsFull));
        var link = Assert.Single(await StubApi.All<WarehouseProduct>("warehouseproducts"));
        Assert.Equal((id, product.Id), (link.WarehouseId, link.ProductId));
    }

    [Fact]
    public async Task Bulk_move_empties_the_source_slot_fills_the_target_and_reports_out_and_in()
    {
        StubApi.NewCompany();
        var product = await ProductTests.AddProduct("Kova");
        int source = await AddWarehouse("Depo A", 1);
        int target = await AddWarehouse("Depo B", 2);
        var slots = await StubApi.All<WarehouseSlot>("warehouse_slots");
        var from = slots.Single(s => s.WarehouseId == source);
        var to = slots.First(s => s.WarehouseId == target);
        await StubApi.Data<object>(new ApiRequest { Action = "update", Table = "warehouse_slots", Id = from.Id, Data = new { quantity = 40m, companyId = GlobalSettings.CurrentCompanyId } });
        var qr = await StubApi.Create<QrCode>("qr_codes", new { company_id = GlobalSettings.CurrentCompanyId, qr_data = "qr-1", product_id = product.Id, quantity = 40m, status = "Stoğa Eklendi", warehouse_slot_id = from.Id });

        // TopluTasimaModal.BtnMove_Click for one full slot
        await StubApi.Data<object>(new ApiRequest { Action = "update", Table = "qr_codes", Id = qr.Id, Data = new { warehouseSlotId = to.Id, companyId = GlobalSettings.CurrentCompanyId } });
        await StubApi.Data<object>(new ApiRequest { Action = "update", Table = "warehouse_slots", Id = from.Id, Data = new { isFull = false, quantity = 0, companyId = GlobalSettings.CurrentCompanyId } });
        await StubApi.Data<object>(new ApiRequest { Action = "update", Table = "warehouse_slots", Id = to.Id, Data = new { isFull = true, quantity = 40m, companyId = GlobalSettings.CurrentCompanyId } });
        foreach (var (type, warehouseId, name, slotId) in new[] { ("OUT", source, "Depo A", from.Id), ("IN", target, "Depo B", to.Id) })
        {
            await StubApi.Create<object>("warehouse_movements", new
            {
                companyId = GlobalSettings.CurrentCompanyId, warehouseId, slotId, productId = (int?)product.Id, quantity = 40m, movementType = type,
                userId = GlobalSettings.CurrentUserId, warehouseName = name, productName = "Kova", userName = "", description = "Toplu taşıma"
            });
        }

        slots = await StubApi.All<WarehouseSlot>("warehouse_slots");
        Assert.Equal((false, 0m), (slots.Single(s => s.Id == from.Id).IsFull, slots.Single(s => s.Id == from.Id).Quantity));
        Assert.Equal((true, 40m), (slots.Single(s => s.Id == to.Id).IsFull, slots.Single(s => s.Id == to.Id).Quantity));
        Assert.Equal(to.Id, Assert.Single(await StubApi.All<QrCode>("qr_codes")).WarehouseSlotId);

        // DepoRaporlariPage: today's movements, filtered by warehouse
        var movements = (await StubApi.All<WarehouseMovement>("warehouse_movements")).Where(m => m.MovementDate >= DateTime.Today).ToList();
        Assert.Equal(2, movements.Count);
        var outOfSource = Assert.Single(movements, m => m.WarehouseId == source);
        Assert.Equal(("OUT", 40m, "Kova", "Toplu taşıma"), (outOfSource.MovementType, outOfSource.Quantity, outOfSource.ProductName, outOfSource.Description));
        Assert.Equal("IN", Assert.Single(movements, m => m.WarehouseId == target).MovementType);
    }
}

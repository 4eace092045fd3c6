/*
 * Builds warehouses with numbered slots and product links, then replays the bulk move between
 * warehouses as the management page performs it. AddWarehouse is also used by ProductionTests. The
 * move takes the full slots of the source warehouse in list order, pairs each with the next free
 * slot of the target by slot number, and moves every label along with it. It then swaps the fill
 * state of the two slots and writes one OUT and one IN movement for the summed quantity.
 */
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
        // Read as a JsonElement because only the new id is used. A null id asks for a new
        // warehouse.
        var created = await StubApi.Data<JsonElement>(new ApiRequest
        {
            Action = "create", Table = "warehouses",
            Data = new { name, id = (int?)null, slotCount, companyId = GlobalSettings.CurrentCompanyId }
        });
        int warehouseId = created.GetProperty("id").GetInt32();
        // Slots are numbered from 1 to slotCount. A count of 0 creates none.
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
        // A warehouse with no slots must still receive its own id, distinct from the next one.
        int first = await AddWarehouse("Depo A", 0);
        int id = await AddWarehouse("Depo B", 3, product.Id);

        Assert.NotEqual(first, id);
        var warehouse = Assert.Single(await StubApi.All<Warehouse>("warehouses"), w => w.Id == id);
        Assert.Equal(("Depo B", 3), (warehouse.Name, warehouse.SlotCount));
        var slots = (await StubApi.All<WarehouseSlot>("warehouse_slots")).Where(s => s.WarehouseId == id).ToList();
        // Slot numbers are expected in order: 1, 2 and 3.
        Assert.Equal(new[] { 1, 2, 3 }, slots.Select(s => s.SlotNumber));
        Assert.All(slots, s => Assert.False(s.IsFull));
        // Depo A was given no products, so the only link is Depo B's.
        var link = Assert.Single(await StubApi.All<WarehouseProduct>("warehouseproducts"));
        Assert.Equal((id, product.Id), (link.WarehouseId, link.ProductId));
    }

    [Fact]
    public async Task Bulk_move_carries_every_label_of_a_slot_with_its_quantity_and_product_and_reports_out_and_in()
    {
        StubApi.NewCompany();
        var kova = await ProductTests.AddProduct("Kova");
        var legen = await ProductTests.AddProduct("Leğen");
        int source = await AddWarehouse("Depo A", 2);
        int target = await AddWarehouse("Depo B", 2);
        var slots = await StubApi.All<WarehouseSlot>("warehouse_slots");
        await ProductionTests.Label(kova.Id, 40, "Stoğa Eklendi", slots.Single(s => s.WarehouseId == source && s.SlotNumber == 1).Id);
        // One label per source slot. Kova's is "Stoğa Eklendi" and Leğen's is "Boşta".
        await ProductionTests.Label(legen.Id, 15, "Boşta", slots.Single(s => s.WarehouseId == source && s.SlotNumber == 2).Id);

        // DepoYonetimiPage.LoadDataAsync: full slots take their product from a "Stoğa Eklendi" label
        var labels = await StubApi.All<QrCode>("qr_codes");
        // Slots are read again because assigning labels is expected to have marked them full.
        slots = await StubApi.All<WarehouseSlot>("warehouse_slots");
        var sourceSlots = slots.Where(s => s.WarehouseId == source && s.IsFull).ToList();
        // Slot 2 holds only a "Boşta" label, so its ProductId stays null here and is filled in
        // further down.
        sourceSlots.ForEach(s => s.ProductId = labels.FirstOrDefault(q => q.WarehouseSlotId == s.Id && q.Status == "Stoğa Eklendi")?.ProductId);
        // Sorted by slot number so the i-th full source slot goes to the i-th free target slot.
        // This needs at least as many free slots as full ones.
        var freeSlots = slots.Where(s => s.WarehouseId == target && !s.IsFull).OrderBy(s => s.SlotNumber).ToList();

        // TopluTasimaModal.BtnMove_Click
        for (int i = 0; i < sourceSlots.Count; i++)
        {
            var (from, dest) = (sourceSlots[i], freeSlots[i]);
            var slotQrs = labels.Where(q => q.WarehouseSlotId == from.Id).ToList();
            // The quantity moved is the sum of the slot's labels: 40 for slot 1 and 15 for slot 2.
            decimal quantity = slotQrs.Sum(q => q.Quantity);
            // Falls back to the first label's product, which gives slot 2 Leğen.
            int? productId = from.ProductId ?? slotQrs.FirstOrDefault()?.ProductId;
            foreach (var qr in slotQrs)
                await StubApi.Data<object>(new ApiRequest { Action = "update", Table = "qr_codes", Id = qr.Id, Data = new { warehouseSlotId = dest.Id, companyId = GlobalSettings.CurrentCompanyId } });
            // The source slot is emptied and the target receives the summed quantity.
            await StubApi.Data<object>(new ApiRequest { Action = "update", Table = "warehouse_slots", Id = from.Id, Data = new { isFull = false, quantity = 0, companyId = GlobalSettings.CurrentCompanyId } });
            await StubApi.Data<object>(new ApiRequest { Action = "update", Table = "warehouse_slots", Id = dest.Id, Data = new { isFull = true, quantity, companyId = GlobalSettings.CurrentCompanyId } });
            // Each moved slot produces two movements with the same product and quantity: OUT from
            // the source and IN to the target.
            foreach (var (type, warehouseId, name, slotId) in new[] { ("OUT", source, "Depo A", from.Id), ("IN", target, "Depo B", dest.Id) })
            {
                await StubApi.Create<object>("warehouse_movements", new
                {
                    companyId = GlobalSettings.CurrentCompanyId, warehouseId, slotId, productId, quantity, movementType = type,
                    userId = GlobalSettings.CurrentUserId, warehouseName = name, productName = from.ProductName, userName = "", description = "Toplu taşıma"
                });
            }
        }

        slots = await StubApi.All<WarehouseSlot>("warehouse_slots");
        Assert.All(slots.Where(s => s.WarehouseId == source), s => Assert.False(s.IsFull));
        // The target slots, in number order, must now hold 40 and 15.
        Assert.Equal(new[] { (true, 40m), (true, 15m) }, slots.Where(s => s.WarehouseId == target).OrderBy(s => s.SlotNumber).Select(s => (s.IsFull, s.Quantity)));
        var targetSlotIds = freeSlots.Select(s => s.Id).ToList();
        // A null slot becomes 0, which no target slot id matches, so an unassigned label fails the
        // check.
        Assert.All(await StubApi.All<QrCode>("qr_codes"), q => Assert.Contains(q.WarehouseSlotId ?? 0, targetSlotIds));

        // DepoRaporlariPage.LoadDataAsync
        var movements = await StubApi.All<WarehouseMovement>("warehouse_movements");
        var expected = new[] { (kova.Id, 40m), (legen.Id, 15m) };
        // The movements are expected in move order, Kova first, and with the same pairs on both
        // sides.
        Assert.Equal(expected, movements.Where(m => m.MovementType == "OUT" && m.WarehouseId == source).Select(m => (m.ProductId, m.Quantity)));
        Assert.Equal(expected, movements.Where(m => m.MovementType == "IN" && m.WarehouseId == target).Select(m => (m.ProductId, m.Quantity)));
    }
}

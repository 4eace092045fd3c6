/*
 * Loads a company's warehouses with their storage type, allowed products and slot contents from
 * the API, turns each into a WarehouseViewModel and binds the list to IcWarehouses. LoadDataAsync
 * runs from the constructor and again when the add or edit dialog closes with true, so every
 * change re-fetches all six tables instead of patching the list. Clicking a card header expands or
 * collapses it, and clicks that start on a header button are left to that button.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Depo_ve_Üretim_Takip.Models;
using Depo_ve_Üretim_Takip.Modals;
using Depo_ve_Üretim_Takip.Services;

namespace Depo_ve_Üretim_Takip.Views.Depo
{
/// <summary>
/// Row shape read from the qr_codes table; only WarehouseSlotId and ProductId are used here, to
/// name the product in a slot. A code with a null WarehouseSlotId never matches a slot.
/// </summary>
public class QrCodeSlotInfo
{
    public int Id { get; set; }
    public int? WarehouseSlotId { get; set; }
    public int ProductId { get; set; }
    public string Status { get; set; } = "";
}

public partial class DepoAyarlariPage : Page
{
    private List<WarehouseViewModel> _allWarehouses = new List<WarehouseViewModel>();

    public DepoAyarlariPage()
    {
        InitializeComponent();
        // Not awaited: the constructor returns before data arrives, and the method reports its own
        // errors in a message box.
        LoadDataAsync();
    }

    private async void LoadDataAsync()
    {
        try
        {
            // The six requests run one after another, all scoped to
            // GlobalSettings.CurrentCompanyId. Only the warehouse response is checked for Success;
            // the others become empty lists when no data comes back.
            var warehousesRes = await ApiService.ExecuteAsync<List<Warehouse>>(new ApiRequest { Action = "getAll", Table = "warehouses", CompanyId = GlobalSettings.CurrentCompanyId });
            var resProducts = await ApiService.ExecuteAsync<List<Product>>(new ApiRequest { Action = "getAll", Table = "products", CompanyId = GlobalSettings.CurrentCompanyId });
            var products = resProducts?.Data ?? new List<Product>();
            
            var resTypes = await ApiService.ExecuteAsync<List<StorageType>>(new ApiRequest { Action = "getAll", Table = "storage_types", CompanyId = GlobalSettings.CurrentCompanyId });
            var storageTypes = resTypes?.Data ?? new List<StorageType>();

            var resWp = await ApiService.ExecuteAsync<List<WarehouseProduct>>(new ApiRequest { Action = "getAll", Table = "warehouseproducts", CompanyId = GlobalSettings.CurrentCompanyId });
            var warehouseProducts = resWp?.Data ?? new List<WarehouseProduct>();

            var resSlots = await ApiService.ExecuteAsync<List<WarehouseSlot>>(new ApiRequest { Action = "getAll", Table = "warehouse_slots", CompanyId = GlobalSettings.CurrentCompanyId });
            var allSlots = resSlots?.Data ?? new List<WarehouseSlot>();

            var resQr = await ApiService.ExecuteAsync<List<QrCodeSlotInfo>>(new ApiRequest { Action = "getAll", Table = "qr_codes", CompanyId = GlobalSettings.CurrentCompanyId });
            var qrCodes = resQr?.Data ?? new List<QrCodeSlotInfo>();
            
            // Cleared only after every fetch has finished, so an exception while fetching leaves
            // the previously shown list unchanged.
            _allWarehouses.Clear();

            if (warehousesRes?.Success == true && warehousesRes.Data != null)
            {
                foreach (var w in warehousesRes.Data)
                {
                    var vm = new WarehouseViewModel
                    {
                        Id = w.Id,
                        Name = w.Name,
                        StorageTypeId = w.StorageTypeId,
                        SlotCount = w.SlotCount
                    };
                    
                    // Assigned Products
                    var assignedIds = warehouseProducts.Where(wp => wp.WarehouseId == w.Id).Select(wp => wp.ProductId).ToList();
                    var assignedNames = products.Where(p => assignedIds.Contains(p.Id)).Select(p => p.Name).ToList();
                    // Example: warehouse-product rows for products 3 and 7 give "NameA, NameB",
                    // and a warehouse with no rows is shown as unrestricted. Ids with no matching
                    // product are dropped silently.
                    vm.ProductName = assignedNames.Any() ? string.Join(", ", assignedNames) : "Tümü (Kısıtlama Yok)";
                    
                    // Storage Type
                    var st = storageTypes.FirstOrDefault(s => s.Id == w.StorageTypeId);
                    if (st != null) vm.StorageTypeName = st.Name;

                    // Slots Logic
                    var whSlots = allSlots.Where(s => s.WarehouseId == w.Id).ToList();
                    // A slot counts as used when it is flagged full or holds a positive quantity.
                    // The same test decides below whether a product name is looked up.
                    vm.UsedSlots = whSlots.Count(s => s.IsFull || s.Quantity > 0);
                    var slotItems = new List<SlotDisplayItem>();
                    foreach(var s in whSlots.OrderBy(s => s.SlotNumber))
                    {
                        // If several QR codes point at this slot, the first one wins. An empty
                        // slot stays "BOŞ" even when a code points to it. An occupied slot with no
                        // code gets the not-scanned label, and a code whose product id is not in
                        // products gets the unknown-product label.
                        var qr = qrCodes.FirstOrDefault(q => q.WarehouseSlotId == s.Id);
                        string pName = "BOŞ";
                        if (s.IsFull || s.Quantity > 0)
                        {
                            if (qr != null)
                            {
                                var p = products.FirstOrDefault(x => x.Id == qr.ProductId);
                                pName = p?.Name ?? "Bilinmeyen Ürün";
                            }
                            else
                            {
                                pName = "Dolu (Ürün Okutulmadı)";
                            }
                        }
                        
                        slotItems.Add(new SlotDisplayItem { 
                            Id = s.Id,
                            WarehouseId = s.WarehouseId,
                            SlotNumber = s.SlotNumber,
                            Quantity = s.Quantity,
                            IsFull = s.IsFull,
                            ProductName = pName
                        });
                    }
                    vm.FilledSlots = slotItems;
                    _allWarehouses.Add(vm);
                }
            }
            
            IcWarehouses.ItemsSource = _allWarehouses;
        }
        catch (Exception ex)
        {
            MessageBox.Show("Veriler yüklenirken hata oluştu: " + ex.Message, "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    private void CardHeader_Click(object sender, MouseButtonEventArgs e)
    {
        if (sender is Border border && border.DataContext is WarehouseViewModel vm)
        {
            // Prevent triggering on button click inside header
            if (e.OriginalSource is Button) return;
            // A click inside a button's template, such as on its text, arrives with a child
            // element as OriginalSource, so that element's TemplatedParent is checked as well.
            if ((e.OriginalSource as FrameworkElement)?.TemplatedParent is Button) return;

            vm.IsExpanded = !vm.IsExpanded;
        }
    }

    private void BtnAddWarehouse_Click(object sender, RoutedEventArgs e)
    {
        // A null warehouse opens the dialog empty. The list reloads only when the dialog returns
        // true.
        var modal = new AddWarehouseModal(null)
        {
            Owner = Window.GetWindow(this)
        };
        if (modal.ShowDialog() == true)
        {
            LoadDataAsync();
        }
    }

    private void BtnEdit_Click(object sender, RoutedEventArgs e)
    {
        // Marks the routed Click as handled so the button's ancestors do not handle it as well.
        e.Handled = true;
        if (sender is Button btn && btn.DataContext is WarehouseViewModel vm)
        {
            // Only these four view-model fields are passed to the dialog; any other Warehouse
            // members keep their defaults.
            var warehouse = new Warehouse
            {
                Id = vm.Id,
                Name = vm.Name,
                StorageTypeId = vm.StorageTypeId,
                SlotCount = vm.SlotCount,
            };
            
            var modal = new AddWarehouseModal(warehouse)
            {
                Owner = Window.GetWindow(this)
            };
            if (modal.ShowDialog() == true)
            {
                LoadDataAsync();
            }
        }
    }
}
}

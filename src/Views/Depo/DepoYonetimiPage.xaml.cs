/*
 * Lists a company's warehouse slots, filtered by warehouse, and lets the user select slots for a
 * bulk move dialog. Loading fetches warehouses, products, QR codes and slots in sequence. It then
 * fills in each slot's product and warehouse names from those lists before filtering into the
 * bound `_slots`. Selection lives on each slot's `IsSelected` flag. After a confirmed dialog,
 * everything is reloaded from the server.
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

namespace Depo_ve_Üretim_Takip.Views.Depo
{
    public partial class DepoYonetimiPage : Page
    {
        /// <summary>
        /// Feeds the filter combo and is also the lookup for slot warehouse names; entry 0 is the
        /// "all warehouses" placeholder.
        /// </summary>
        private ObservableCollection<Warehouse> _warehouses = new ObservableCollection<Warehouse>();
        private ObservableCollection<WarehouseSlot> _slots = new ObservableCollection<WarehouseSlot>();
        /// <summary>
        /// Every enriched slot from the server; `_slots` holds only the subset for the chosen
        /// warehouse.
        /// </summary>
        private ObservableCollection<WarehouseSlot> _allSlots = new ObservableCollection<WarehouseSlot>();

        public DepoYonetimiPage()
        {
            InitializeComponent();
            LoadDataAsync();
        }

        private async void LoadDataAsync()
        {
            try
            {
                // Load warehouses
                var whsResponse = await ApiService.ExecuteAsync<List<Warehouse>>(new ApiRequest { Action = "getAll", Table = "warehouses", CompanyId = GlobalSettings.CurrentCompanyId });
                _warehouses.Clear();
                
                var allWh = new Warehouse { Id = 0, Name = "Tüm Depolar" };
                _warehouses.Add(allWh);
                
                if (whsResponse != null && whsResponse.Success && whsResponse.Data != null)
                {
                    foreach (var wh in whsResponse.Data)
                    {
                        _warehouses.Add(wh);
                    }
                }
                CmbWarehouseFilter.ItemsSource = _warehouses;
                // Setting the index can raise `SelectionChanged`, which filters whatever
                // `_allSlots` holds at that moment. The final `FilterSlots` call below refreshes
                // the grid once the slots are loaded.
                CmbWarehouseFilter.SelectedIndex = 0;
                
                // Load products and qrcodes for occupied slots
                var prodResponse = await ApiService.ExecuteAsync<List<Product>>(new ApiRequest { Action = "getAll", Table = "products", CompanyId = GlobalSettings.CurrentCompanyId });
                // Only a null response or null `Data` falls back to an empty list; these lists
                // serve solely as lookups for the name fill-in below.
                var products = prodResponse?.Data ?? new List<Product>();
                
                var qrResponse = await ApiService.ExecuteAsync<List<QrCode>>(new ApiRequest { Action = "getAll", Table = "qr_codes", CompanyId = GlobalSettings.CurrentCompanyId });
                var qrCodes = qrResponse?.Data ?? new List<QrCode>();

                // Load slots
                var slotsResponse = await ApiService.ExecuteAsync<List<WarehouseSlot>>(new ApiRequest { Action = "getAll", Table = "warehouse_slots", CompanyId = GlobalSettings.CurrentCompanyId });
                _allSlots.Clear();
                
                if (slotsResponse != null && slotsResponse.Success && slotsResponse.Data != null)
                {
                    foreach (var slot in slotsResponse.Data)
                    {
                        // A full slot takes its product from the first QR code tied to it with
                        // status "Stoğa Eklendi". If such a code exists but no product has that
                        // id, `ProductName` keeps whatever the server sent. A full slot with no
                        // matching code, or any empty slot, shows "-".
                        if (slot.IsFull)
                        {
                            var slotQr = qrCodes.FirstOrDefault(q => q.WarehouseSlotId == slot.Id && q.Status == "Stoğa Eklendi");
                            if (slotQr != null)
                            {
                                slot.ProductId = slotQr.ProductId;
                                var prod = products.FirstOrDefault(p => p.Id == slotQr.ProductId);
                                if (prod != null)
                                {
                                    slot.ProductName = prod.Name;
                                }
                            }
                            else
                            {
                                slot.ProductName = "-";
                            }
                        }
                        else
                        {
                            slot.ProductName = "-";
                        }

                        // The name stays as received when the slot's warehouse is not in the
                        // loaded list.
                        var wh = _warehouses.FirstOrDefault(w => w.Id == slot.WarehouseId);
                        if (wh != null) slot.WarehouseName = wh.Name;
                        
                        _allSlots.Add(slot);
                    }
                }
                
                FilterSlots();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Veriler yüklenirken hata oluştu: " + ex.Message, "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void FilterSlots()
        {
            int selectedWarehouseId = (int?)CmbWarehouseFilter.SelectedValue ?? 0;
            // Id 0 shows all slots; any other id keeps only that warehouse's slots.
            var filtered = selectedWarehouseId != 0 
                ? _allSlots.Where(s => s.WarehouseId == selectedWarehouseId) 
                : _allSlots;

            _slots.Clear();
            foreach (var slot in filtered)
            {
                _slots.Add(slot);
            }
            DgWarehouseSlots.ItemsSource = _slots;
            // The select-all box is reset because the visible set has changed. The null check lets
            // this run even when the checkbox field has not been assigned. Slots hidden by the
            // filter keep their `IsSelected` flag, but bulk actions read only `_slots`.
            if (ChkSelectAll != null) ChkSelectAll.IsChecked = false;
        }

        private void CmbWarehouseFilter_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            FilterSlots();
        }

        private void ChkSelectAll_Click(object sender, RoutedEventArgs e)
        {
            // `HasValue` skips the indeterminate state, which would otherwise give no true or
            // false to apply.
            if (sender is CheckBox chkAll && chkAll.IsChecked.HasValue)
            {
                // Only the currently visible slots are changed, not the whole `_allSlots` list.
                foreach (var slot in _slots)
                {
                    slot.IsSelected = chkAll.IsChecked.Value;
                }
                // The grid is refreshed so the row checkboxes show the new `IsSelected` values.
                DgWarehouseSlots.Items.Refresh();
            }
        }

        private void BtnBulkAction_Click(object sender, RoutedEventArgs e)
        {
            // Only slots that are both visible and ticked are passed to the dialog.
            var selectedSlots = _slots.Where(s => s.IsSelected).ToList();
            if (!selectedSlots.Any())
            {
                MessageBox.Show("Lütfen işlem yapmak için en az bir slot seçin.", "Uyarı", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            var modal = new TopluTasimaModal(selectedSlots);
            // Setting the owner keeps the dialog centred over, and modal to, the window hosting
            // this page.
            modal.Owner = Window.GetWindow(this);
            
            if (modal.ShowDialog() == true)
            {
                // The full reload rebuilds the slots from server data, which reflects the move and
                // drops the previous selection.
                LoadDataAsync();
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Depo_ve_Üretim_Takip.Models;
using Depo_ve_Üretim_Takip.Services;

namespace Depo_ve_Üretim_Takip.Modals
{
    public partial class TopluTasimaModal : Window
    {
        private readonly List<WarehouseSlot> _selectedSlots;

        public TopluTasimaModal(List<WarehouseSlot> selectedSlots)
        {
            InitializeComponent();
            _selectedSlots = selectedSlots;
            DgSlots.ItemsSource = _selectedSlots;
            LoadWarehousesAsync();
        }

        private async void LoadWarehousesAsync()
        {
            try
            {
                var res = await ApiService.ExecuteAsync<List<Warehouse>>(new ApiRequest { Action = "getAll", Table = "warehouses", CompanyId = GlobalSettings.CurrentCompanyId });
                if (res != null && res.Success && res.Data != null)
                {
                    CmbTargetWarehouse.ItemsSource = res.Data;
                }
                else
                {
                    MessageBox.Show("Depolar yüklenemedi: " + res?.Message, "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Depolar yüklenirken hata oluştu: " + ex.Message, "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private async void BtnMove_Click(object sender, RoutedEventArgs e)
        {
            if (CmbTargetWarehouse.SelectedItem is not Warehouse target)
            {
                MessageBox.Show("Lütfen hedef depoyu seçin.", "Uyarı", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            var sourceSlots = _selectedSlots.Where(s => s.IsFull).ToList();
            if (!sourceSlots.Any())
            {
                MessageBox.Show("Seçilen alanlarda taşınacak dolu alan yok.", "Uyarı", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            BtnMove.IsEnabled = false;
            try
            {
                var slotsRes = await ApiService.ExecuteAsync<List<WarehouseSlot>>(new ApiRequest { Action = "getAll", Table = "warehouse_slots", CompanyId = GlobalSettings.CurrentCompanyId });
                var freeSlots = (slotsRes?.Data ?? new List<WarehouseSlot>())
                    .Where(s => s.WarehouseId == target.Id && !s.IsFull)
                    .OrderBy(s => s.SlotNumber)
                    .ToList();

                if (freeSlots.Count < sourceSlots.Count)
                {
                    MessageBox.Show($"'{target.Name}' deposunda yeterli boş alan yok.\nGereken: {sourceSlots.Count}, Boş: {freeSlots.Count}", "Uyarı", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                var qrRes = await ApiService.ExecuteAsync<List<QrCode>>(new ApiRequest { Action = "getAll", Table = "qr_codes", CompanyId = GlobalSettings.CurrentCompanyId });
                if (qrRes == null || !qrRes.Success || qrRes.Data == null)
                {
                    MessageBox.Show("Etiketler yüklenemedi, taşıma yapılmadı: " + qrRes?.Message, "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                var qrCodes = qrRes.Data;

                for (int i = 0; i < sourceSlots.Count; i++)
                {
                    var source = sourceSlots[i];
                    var dest = freeSlots[i];

                    var slotQrs = qrCodes.Where(q => q.WarehouseSlotId == source.Id).ToList();
                    decimal quantity = slotQrs.Sum(q => q.Quantity);
                    int? productId = source.ProductId ?? slotQrs.FirstOrDefault()?.ProductId;

                    foreach (var qr in slotQrs)
                    {
                        if (MoveFailed(await ApiService.ExecuteAsync<object>(new ApiRequest { Action = "update", Table = "qr_codes", Id = qr.Id, Data = new { warehouseSlotId = dest.Id, companyId = GlobalSettings.CurrentCompanyId } }))) return;
                    }

                    if (MoveFailed(await ApiService.ExecuteAsync<object>(new ApiRequest { Action = "update", Table = "warehouse_slots", Id = source.Id, Data = new { isFull = false, quantity = 0, companyId = GlobalSettings.CurrentCompanyId } }))) return;
                    if (MoveFailed(await ApiService.ExecuteAsync<object>(new ApiRequest { Action = "update", Table = "warehouse_slots", Id = dest.Id, Data = new { isFull = true, quantity, companyId = GlobalSettings.CurrentCompanyId } }))) return;

                    if (MoveFailed(await CreateMovementAsync("OUT", source.WarehouseId, source.WarehouseName, source.Id, source, productId, quantity))) return;
                    if (MoveFailed(await CreateMovementAsync("IN", target.Id, target.Name, dest.Id, source, productId, quantity))) return;
                }

                MessageBox.Show($"{sourceSlots.Count} alan '{target.Name}' deposuna taşındı.", "Başarılı", MessageBoxButton.OK, MessageBoxImage.Information);
                DialogResult = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Taşıma sırasında hata: " + ex.Message, "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                BtnMove.IsEnabled = true;
            }
        }

        // Yarıda kalan taşıma bildirilir ve pencere kapanır: sayfa alanların son durumunu yeniden yükler
        private bool MoveFailed(ApiResponse<object>? response)
        {
            if (response != null && response.Success) return false;
            MessageBox.Show("Taşıma yarıda kaldı: " + response?.Message, "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
            DialogResult = true;
            return true;
        }

        private static Task<ApiResponse<object>?> CreateMovementAsync(string movementType, int warehouseId, string warehouseName, int slotId, WarehouseSlot source, int? productId, decimal quantity)
        {
            return ApiService.ExecuteAsync<object>(new ApiRequest
            {
                Action = "create",
                Table = "warehouse_movements",
                Data = new
                {
                    companyId = GlobalSettings.CurrentCompanyId,
                    warehouseId,
                    slotId,
                    productId,
                    quantity,
                    movementType,
                    userId = GlobalSettings.CurrentUserId,
                    warehouseName,
                    productName = source.ProductName,
                    userName = GlobalSettings.CurrentUserName,
                    description = "Toplu taşıma"
                }
            });
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e) => DialogResult = false;
        private void BtnClose_Click(object sender, RoutedEventArgs e) => DialogResult = false;
    }
}

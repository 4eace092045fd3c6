/*
 * Creates or edits a warehouse together with its numbered storage slots and its product links, all
 * through ApiService requests scoped to the current company. Loading fills the product list with
 * non-deleted products. When an existing warehouse is passed in, loading also fills its fields,
 * preselects the products it is linked to and remembers those links in _currentWarehouseProducts.
 * Saving first writes the warehouse itself, then finds its id, creates the slots that are missing,
 * deletes every remembered link and creates one link per selected product. A failure after the
 * warehouse is written still closes the dialog with a true result.
 */
using Depo_ve_Üretim_Takip.Models;
using Depo_ve_Üretim_Takip.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;

namespace Depo_ve_Üretim_Takip.Modals
{
    public partial class AddWarehouseModal : Window
    {
        /// <summary>
        /// Holds the non-deleted products bound to LstProducts; preselection on load looks products
        /// up in this list.
        /// </summary>
        private ObservableCollection<Product> _products = new ObservableCollection<Product>();
        /// <summary>
        /// Null means create mode; otherwise its Id is the target of the update and of the slot and
        /// link requests.
        /// </summary>
        private Warehouse _editingWarehouse = null;
        /// <summary>
        /// Links the edited warehouse had at load time; save deletes each of them before adding the
        /// current selection, and it stays empty in create mode.
        /// </summary>
        private List<WarehouseProduct> _currentWarehouseProducts = new List<WarehouseProduct>();

        public AddWarehouseModal(Warehouse warehouse = null)
        {
            InitializeComponent();
            _editingWarehouse = warehouse;

            if (_editingWarehouse != null)
            {
                TxtTitle.Text = "Depo Düzenle";
            }

            // Started without awaiting, so the window appears while requests run; errors are
            // caught inside and shown in a message box.
            LoadDataAsync();
        }

        private async void LoadDataAsync()
        {
            try
            {
                // Load Products
                var pResult = await ApiService.ExecuteAsync<List<Product>>(new ApiRequest { Action = "getAll", Table = "products", CompanyId = GlobalSettings.CurrentCompanyId });
                if (pResult?.Success == true && pResult.Data != null)
                {
                    // Products flagged IsDeleted are left out, so they can neither be shown nor
                    // preselected.
                    foreach (var p in pResult.Data.Where(x => !x.IsDeleted))
                    {
                        _products.Add(p);
                    }
                }
                LstProducts.ItemsSource = _products;

                // If Editing, load data
                if (_editingWarehouse != null)
                {
                    TxtName.Text = _editingWarehouse.Name;
                    TxtSlotCount.Text = _editingWarehouse.SlotCount.ToString();

                    // All link rows of the company are fetched and then filtered here by warehouse
                    // id.
                    var wpResult = await ApiService.ExecuteAsync<List<WarehouseProduct>>(new ApiRequest { Action = "getAll", Table = "warehouseproducts", CompanyId = GlobalSettings.CurrentCompanyId });
                    if (wpResult?.Success == true && wpResult.Data != null)
                    {
                        _currentWarehouseProducts = wpResult.Data.Where(wp => wp.WarehouseId == _editingWarehouse.Id).ToList();
                        foreach (var wp in _currentWarehouseProducts)
                        {
                            // A link whose product is not in the list, such as a deleted product,
                            // is not preselected, yet it stays in _currentWarehouseProducts and is
                            // still deleted on save.
                            var product = _products.FirstOrDefault(p => p.Id == wp.ProductId);
                            if (product != null)
                            {
                                LstProducts.SelectedItems.Add(product);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Veriler yüklenirken hata: " + ex.Message, "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private async void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(TxtName.Text))
            {
                MessageBox.Show("Lütfen depo adını doldurun.", "Uyarı", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Zero is accepted; negative or non-numeric text is rejected.
            if (!int.TryParse(TxtSlotCount.Text, out int slotCount) || slotCount < 0)
            {
                MessageBox.Show("Geçerli bir depo alanı sayısı girin.", "Uyarı", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Create or update is chosen by edit mode; for an update the target id travels in
            // request.Id, set just below, while the body sends a null id.
            var request = new ApiRequest
            {
                Action = _editingWarehouse == null ? "create" : "update",
                Table = "warehouses",
                Data = new
                {
                    name = TxtName.Text.Trim(),
                    id = (int?)null,
                    slotCount = slotCount,
                    companyId = GlobalSettings.CurrentCompanyId
                }
            };
            if (_editingWarehouse != null)
            {
                request.Id = _editingWarehouse.Id;
            }

            try
            {
                var result = await ApiService.ExecuteAsync<JsonElement>(request);
                if (result == null || !result.Success)
                {
                    MessageBox.Show("Kaydetme başarısız: " + result?.Message, "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                // For a new warehouse the id starts at 0 and is taken from the response below; if
                // the response carries none, the slot and link steps are skipped, yet the save is
                // still reported as successful.
                int warehouseId = _editingWarehouse?.Id ?? 0;

                // Read the assigned Id of a newly created warehouse from the backend response
                if (_editingWarehouse == null && result.Data.ValueKind == JsonValueKind.Object &&
                    (result.Data.TryGetProperty("id", out var idProp) || result.Data.TryGetProperty("Id", out idProp)))
                {
                    // The id is accepted under either casing and as a JSON number or a numeric
                    // string; anything else leaves it at 0.
                    if (idProp.ValueKind == JsonValueKind.Number)
                    {
                        warehouseId = idProp.GetInt32();
                    }
                    else if (idProp.ValueKind == JsonValueKind.String && int.TryParse(idProp.GetString(), out int parsedId))
                    {
                        warehouseId = parsedId;
                    }
                }

                if (warehouseId > 0)
                {
                    // Add the missing slots after the existing ones
                    var slotsResult = await ApiService.ExecuteAsync<List<WarehouseSlot>>(new ApiRequest { Action = "getAll", Table = "warehouse_slots", CompanyId = GlobalSettings.CurrentCompanyId });
                    if (SaveFailed(slotsResult, "depo alanları okunamadı")) return;
                    // Slots are counted, not read by number: with 3 existing slots and a slot
                    // count of 5, slots numbered 4 and 5 are created, and lowering the count
                    // removes no slot.
                    var existingSlots = slotsResult?.Data?.Where(s => s.WarehouseId == warehouseId).ToList() ?? new List<WarehouseSlot>();
                    int existingCount = existingSlots.Count;

                    if (existingCount < slotCount)
                    {
                        for (int n = existingCount + 1; n <= slotCount; n++)
                        {
                            var slotResult = await ApiService.ExecuteAsync<object>(new ApiRequest
                            {
                                Action = "create",
                                Table  = "warehouse_slots",
                                Data   = new
                                {
                                    warehouseId = warehouseId,
                                    slotNumber = n,
                                    currentStock = 0,
                                    isInLossStock = false,
                                    companyId = GlobalSettings.CurrentCompanyId
                                }
                            });
                            // Each slot is created by its own request, so a failure stops the loop
                            // with the earlier slots already stored.
                            if (SaveFailed(slotResult, "depo alanı oluşturulamadı")) return;
                        }
                    }

                    // Sync warehouse products: remove previous links, then add the selected ones
                    foreach (var wp in _currentWarehouseProducts)
                    {
                        // Links are removed one request at a time by row id; a failed delete stops
                        // before any new link is written.
                        var deleteResult = await ApiService.ExecuteAsync<object>(new ApiRequest
                        {
                            Action = "delete",
                            Table  = "warehouseproducts",
                            Id     = wp.Id
                        });
                        if (SaveFailed(deleteResult, "ürün bağlantısı kaldırılamadı")) return;
                    }

                    foreach (var item in LstProducts.SelectedItems)
                    {
                        // Entries in the selection that are not Product are skipped.
                        if (item is not Product p) continue;

                        var linkResult = await ApiService.ExecuteAsync<object>(new ApiRequest
                        {
                            Action = "create",
                            Table  = "warehouseproducts",
                            Data   = new
                            {
                                warehouseId = warehouseId,
                                productId = p.Id,
                                companyId = GlobalSettings.CurrentCompanyId
                            }
                        });
                        if (SaveFailed(linkResult, "ürün bağlantısı kaydedilemedi")) return;
                    }
                }

                MessageBox.Show("Depo başarıyla kaydedildi.", "Başarılı", MessageBoxButton.OK, MessageBoxImage.Information);
                // Reached only when every request succeeded; setting DialogResult closes the
                // dialog with true.
                DialogResult = true;
            }
            catch (Exception ex)
            {
                // Exceptions from any request land here, and unlike SaveFailed this leaves the
                // dialog open even if the warehouse was already written.
                MessageBox.Show("Bağlantı hatası: " + ex.Message, "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        // Depo kaydedildi ama sonraki adım başarısız: bildirilir, pencere kapanır ve sayfa depoyu yeniden yükler
        private bool SaveFailed<T>(ApiResponse<T>? response, string what)
        {
            // A null response counts as a failure just like Success false, and the message then
            // shows no server text.
            if (response != null && response.Success) return false;
            MessageBox.Show($"Depo kaydedildi ancak {what}: " + response?.Message, "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
            // Returning true makes BtnSave_Click stop at once, so later slots or links stay
            // undone.
            DialogResult = true;
            return true;
        }

        /// <summary>
        /// Cancel and close both end with false, which lets the caller tell them apart from a save.
        /// </summary>
        private void BtnCancel_Click(object sender, RoutedEventArgs e) => DialogResult = false;
        private void BtnClose_Click(object sender, RoutedEventArgs e) => DialogResult = false;
    }
}

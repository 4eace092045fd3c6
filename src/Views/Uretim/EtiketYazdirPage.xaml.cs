/*
 * Prints production labels for a chosen product. On load it fetches products, warehouse-product
 * links and warehouse slots from the API and keeps them in the page's fields. Choosing a product
 * fills the quantity box and rebuilds an on-screen label preview. The print button checks raw
 * material stock, picks free slots (the product's own warehouses first) and writes one production
 * record for the whole batch. Then, for each label, it links the warehouse if needed, saves a QR
 * record tied to its slot and, when a COM port is set, sends a ZPL label to that port.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO.Ports;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Depo_ve_Üretim_Takip.Models;
using Depo_ve_Üretim_Takip.Services;

namespace Depo_ve_Üretim_Takip.Views.Uretim
{
    public partial class EtiketYazdirPage : Page
    {
        /// <summary>
        /// Items bound to the product combo box; they are refilled from _allProducts after each
        /// successful product load.
        /// </summary>
        private ObservableCollection<Product> _products = new();
        /// <summary>
        /// Every warehouse slot returned by the server, with ProductName filled from _allProducts;
        /// it is appended to during the load and never cleared here.
        /// </summary>
        private List<SlotDisplayItem> _allSlots = new();
        /// <summary>
        /// Products not marked deleted; also the lookup used to name each slot's product.
        /// </summary>
        private List<Product> _allProducts = new();
        /// <summary>
        /// Product-to-warehouse links, used to prefer a product's own warehouses when picking slots
        /// for labels.
        /// </summary>
        private List<WarehouseProduct> _warehouseProducts = new();

        public EtiketYazdirPage()
        {
            InitializeComponent();
            // Starts the load without awaiting it, so the page appears before data arrives and the
            // combo box stays empty until the product call returns.
            LoadDataAsync();
        }

        private async void LoadDataAsync()
        {
            // The three requests run one after another; an unsuccessful response just leaves that
            // field as it was, while an exception stops the remaining loads and shows a single
            // error box.
            try
            {
                // 1. Ürünleri yükle
                var productsResponse = await ApiService.ExecuteAsync<List<Product>>(new ApiRequest
                {
                    Action = "getAll",
                    Table = "products",
                    CompanyId = GlobalSettings.CurrentCompanyId
                });

                if (productsResponse?.Success == true && productsResponse.Data != null)
                {
                    _allProducts = productsResponse.Data.Where(x => !x.IsDeleted).ToList();
                    _products.Clear();
                    foreach (var item in _allProducts)
                        _products.Add(item);
                    CmbProducts.ItemsSource = _products;
                }

                // 2. Ürüne bağlı tüm depoları (warehouses) yükle
                var wpResponse = await ApiService.ExecuteAsync<List<WarehouseProduct>>(new ApiRequest
                {
                    Action = "getAll",
                    Table = "warehouseproducts",
                    CompanyId = GlobalSettings.CurrentCompanyId
                });
                if (wpResponse?.Success == true && wpResponse.Data != null)
                {
                    _warehouseProducts = wpResponse.Data;
                }

                // 3. Slotları yükle
                var slotsResponse = await ApiService.ExecuteAsync<List<SlotDisplayItem>>(new ApiRequest
                {
                    Action = "getAll",
                    Table = "warehouse_slots",
                    CompanyId = GlobalSettings.CurrentCompanyId
                });

                if (slotsResponse?.Success == true && slotsResponse.Data != null)
                {
                    foreach (var slot in slotsResponse.Data)
                    {
                        // Products are loaded first so slot names can be resolved here; a slot
                        // whose product is deleted or absent keeps the ProductName the server
                        // sent.
                        var p = _allProducts.FirstOrDefault(x => x.Id == slot.ProductId);
                        if (p != null) slot.ProductName = p.Name;

                        _allSlots.Add(slot);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Veriler yüklenirken hata oluştu: " + ex.Message, "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void CmbProducts_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (CmbProducts.SelectedItem is Product p)
            {
                // Pre-fills the product's package quantity; the "0.##" format drops trailing
                // zeros, so 12.50 shows as 12.5 and 10 shows as 10.
                TxtQuantity.Text = p.PackageQuantity.ToString("0.##");
            }
            UpdateQrPreview();
        }

        private void UpdateQrPreview()
        {
            // Rows, columns and children are all cleared because every call rebuilds the whole
            // preview from scratch.
            InnerLabelGrid.Children.Clear();
            InnerLabelGrid.RowDefinitions.Clear();
            InnerLabelGrid.ColumnDefinitions.Clear();

            if (CmbProducts.SelectedItem is Product p)
            {
                // Sizes the preview as a 100 by 60 mm label: 3.78 is about 96 WPF units per inch
                // divided by 25.4 mm, giving 378 by 226.8 units.
                LabelContainer.Width = 100 * 3.78;
                LabelContainer.Height = 60 * 3.78;

                // Sample code for the preview only, with second resolution and no random suffix;
                // each printed label gets its own code in the print loop.
                string textQr = $"qr-{DateTime.Now:yyMMddHHmmss}";

                var imgQr = new Image
                {
                    Source = QrGeneratorService.GenerateQrImage(textQr),
                    Stretch = Stretch.Uniform,
                };

                var txtQrCode = new TextBlock
                {
                    Text = textQr,
                    FontSize = 12,
                    FontFamily = new FontFamily("Consolas"),
                    HorizontalAlignment = HorizontalAlignment.Center,
                    Margin = new Thickness(0, 5, 0, 0)
                };

                var leftStack = new StackPanel
                {
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center
                };
                leftStack.Children.Add(imgQr);
                leftStack.Children.Add(txtQrCode);

                // The Viewbox scales the QR image and its caption together to fit the left column.
                var leftView = new Viewbox { Child = leftStack, Margin = new Thickness(10) };

                // The box text is shown as typed, without parsing; an empty box shows a question
                // mark instead.
                string qtyText = string.IsNullOrEmpty(TxtQuantity.Text) ? "?" : TxtQuantity.Text;

                var rightStack = new StackPanel
                {
                    VerticalAlignment = VerticalAlignment.Center,
                    HorizontalAlignment = HorizontalAlignment.Center
                };
                rightStack.Children.Add(new TextBlock { Text = string.IsNullOrEmpty(GlobalSettings.CurrentCompanyName) ? "Firma Adı" : GlobalSettings.CurrentCompanyName, FontWeight = FontWeights.Bold, FontSize = 18, Margin = new Thickness(0, 0, 0, 5) });
                rightStack.Children.Add(new TextBlock { Text = $"Ürün: {p.Name}", FontSize = 14, Margin = new Thickness(0, 0, 0, 2) });
                rightStack.Children.Add(new TextBlock { Text = $"Renk: {(string.IsNullOrEmpty(p.ColorName) ? "—" : p.ColorName)}", FontSize = 14, Margin = new Thickness(0, 0, 0, 2) });
                rightStack.Children.Add(new TextBlock { Text = $"Miktar: {qtyText}", FontSize = 14, Margin = new Thickness(0, 0, 0, 8) });
                // The slot is chosen only at print time, so the preview shows a placeholder
                // instead of a warehouse area.
                rightStack.Children.Add(new TextBlock { Text = "Depo Alanı: [Otomatik Atanacak]", FontSize = 12, FontWeight = FontWeights.SemiBold, Foreground = Brushes.DarkSlateGray });

                var rightView = new Viewbox { Child = rightStack, Margin = new Thickness(10) };

                // Two equal star columns with an auto column between them split the label into
                // halves around the 1-unit separator.
                InnerLabelGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                InnerLabelGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                InnerLabelGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                var ayrac = new System.Windows.Shapes.Rectangle { Width = 1, Fill = Brushes.Black, Margin = new Thickness(0, 5, 0, 5) };

                Grid.SetColumn(leftView, 0);
                Grid.SetColumn(ayrac, 1);
                Grid.SetColumn(rightView, 2);

                InnerLabelGrid.Children.Add(leftView);
                InnerLabelGrid.Children.Add(ayrac);
                InnerLabelGrid.Children.Add(rightView);
            }
            else
            {
                // NaN restores automatic sizing, so the container shrinks to the hint text when no
                // product is selected.
                LabelContainer.Width = double.NaN;
                LabelContainer.Height = double.NaN;

                InnerLabelGrid.Children.Add(new TextBlock
                {
                    Text = "— Ürün seçin —",
                    Foreground = Brushes.Gray,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center
                });
            }
        }

        private async void BtnPrint_Click(object sender, RoutedEventArgs e)
        {
            if (CmbProducts.SelectedItem is not Product selectedProduct)
            {
                MessageBox.Show("Lütfen bir ürün seçin.", "Uyarı", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Commas become dots and the invariant culture is used, so "12,5" and "12.5" both
            // parse to 12.5; zero or a negative value is rejected.
            if (!decimal.TryParse(TxtQuantity.Text.Replace(',', '.'), NumberStyles.Any, CultureInfo.InvariantCulture, out decimal qty) || qty <= 0)
            {
                MessageBox.Show("Geçerli bir miktar girin.", "Uyarı", MessageBoxButton.OK, MessageBoxImage.Warning); return;
            }

            if (!int.TryParse(TxtPrintCount.Text, out int printCount) || printCount <= 0)
            {
                MessageBox.Show("Geçerli bir etiket sayısı girin.", "Uyarı", MessageBoxButton.OK, MessageBoxImage.Warning); return;
            }

            // Warehouses already linked to the product; the loop below adds to this list when it
            // links a new warehouse, so each warehouse is linked at most once per batch.
            var assignedWarehouseIds = _warehouseProducts
                .Where(wp => wp.ProductId == selectedProduct.Id)
                .Select(wp => wp.WarehouseId)
                .ToList();

            try
            {
                BtnPrint.IsEnabled = false;

                // 1. Hammadde stok kontrolü
                var dependencyResponse = await ApiService.ExecuteAsync<CheckDependenciesResult>(new ApiRequest
                {
                    Action = "check_dependencies",
                    Data = new
                    {
                        product_id = selectedProduct.Id,
                        quantity = qty,
                        print_count = printCount,
                        company_id = GlobalSettings.CurrentCompanyId
                    }
                });

                // Only a successful response with data can block printing; a null response, or
                // success without data, falls through and printing continues.
                if (dependencyResponse?.Success == true && dependencyResponse.Data != null)
                {
                    if (!dependencyResponse.Data.CanPrint)
                    {
                        // Builds one bullet line per short material from the server's needed,
                        // available and shortage figures, for example needed 10, available 7.5,
                        // shortage 2.5.
                        var shortageMsg = string.Join("\n",
                            dependencyResponse.Data.Shortages.Select(s =>
                                $"  • {s.MaterialName}: Gereken {s.Needed:0.##}, Mevcut {s.Available:0.##} (Eksik: {s.Shortage:0.##})"));

                        MessageBox.Show($"Etiket basılamadı! Yeterli hammadde stoğu bulunmuyor:\n\n{shortageMsg}",
                            "Yetersiz Hammadde", MessageBoxButton.OK, MessageBoxImage.Warning);
                        BtnPrint.IsEnabled = true;
                        return;
                    }
                }
                else if (dependencyResponse?.Success == false)
                {
                    MessageBox.Show($"Hammadde stok kontrolü sırasında hata:\n{dependencyResponse.Message}",
                        "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
                    BtnPrint.IsEnabled = true;
                    return;
                }

                // 2. COM Port ve slot kontrolleri, basılacak etiket kadar üretim kaydı
                string comPort = GlobalSettings.SavedComPort;
                int baudRate = GlobalSettings.SavedBaudRate;

                // Prefers free slots in the product's linked warehouses; a product with no links
                // may use any free slot.
                var usableSlots = assignedWarehouseIds.Any()
                    ? _allSlots.Where(s => assignedWarehouseIds.Contains(s.WarehouseId) && !s.IsFull).ToList()
                    : _allSlots.Where(s => !s.IsFull).ToList();

                // Tops up with free slots from other warehouses, appended after the preferred ones
                // so those are used first; with 5 labels, 2 free linked slots and 4 free
                // elsewhere, there are 6 candidates and 5 labels go out.
                if (usableSlots.Count < printCount)
                {
                    var remainingSlots = _allSlots.Where(s => !s.IsFull && !usableSlots.Contains(s)).ToList();
                    usableSlots.AddRange(remainingSlots);
                }

                if (usableSlots.Count == 0)
                {
                    MessageBox.Show("Sistemde hiçbir depoda boş alan kalmamış! Etiket basılamadı.", "Uyarı", MessageBoxButton.OK, MessageBoxImage.Warning);
                    BtnPrint.IsEnabled = true;
                    return;
                }

                // Prints as many labels as there are slots; with 5 requested and 3 slots, a
                // warning is shown and 3 are printed.
                int actualPrint = Math.Min(printCount, usableSlots.Count);
                if (actualPrint < printCount)
                {
                    MessageBox.Show($"Toplam {printCount} etiket istendi ama yalnızca {actualPrint} boş alan mevcut.\n{actualPrint} etiket basılacak.",
                        "Kapasite Uyarısı", MessageBoxButton.OK, MessageBoxImage.Warning);
                }

                // One production record covers the whole batch, written before any label: 12.5 per
                // label over 4 labels records 50.
                var prodRecord = new
                {
                    company_id = GlobalSettings.CurrentCompanyId,
                    product_id = selectedProduct.Id,
                    produced_quantity = qty * actualPrint, // Basılacak etiketlerin toplam miktarı
                    user_id = GlobalSettings.CurrentUserId
                };
                var prodResponse = await ApiService.ExecuteAsync<object>(new ApiRequest { Action = "create", Table = "production_records", Data = prodRecord });

                if (prodResponse == null || !prodResponse.Success)
                {
                    MessageBox.Show("Üretim kaydı oluşturulamadı: " + prodResponse?.Message, "Hata", MessageBoxButton.OK, MessageBoxImage.Error); BtnPrint.IsEnabled = true; return;
                }

                // 3. Etiketleri Oluştur ve Slotları İşaretle
                int printed = 0;
                // Slots are taken in list order, one label per slot; a return inside the loop
                // skips the success message and form reset, while the finally block still
                // re-enables the button.
                for (int i = 0; i < actualPrint; i++)
                {
                    var slotForThisQr = usableSlots[i];

                    // The slot is flagged full before the server calls, and the flag is cleared
                    // again if the link or QR record fails.
                    slotForThisQr.IsFull = true;
                    await Task.Delay(2); // Etiketler farklı ms'lerde üretilsin

                    // The timestamp has only second resolution, so the random suffix from 1000 to
                    // 9998 (Next excludes its upper bound) is what separates labels made in the
                    // same second.
                    string qrData = $"qr-{DateTime.Now:yyMMddHHmmss}-{new Random().Next(1000, 9999)}";

                    var qrRec = new
                    {
                        company_id = GlobalSettings.CurrentCompanyId,
                        qr_data = qrData,
                        product_id = selectedProduct.Id,
                        quantity = qty,
                        status = "Boşta",
                        user_id = GlobalSettings.CurrentUserId,
                        warehouse_slot_id = slotForThisQr.Id
                    };

                    // A slot in an unlinked warehouse first gets a warehouse-product link; the
                    // warehouse is then added to the list so later labels in it skip this call.
                    if (assignedWarehouseIds != null && !assignedWarehouseIds.Contains(slotForThisQr.WarehouseId))
                    {
                        var linkResponse = await ApiService.ExecuteAsync<object>(new ApiRequest
                        {
                            Action = "create",
                            Table = "warehouseproducts",
                            Data = new
                            {
                                warehouse_id = slotForThisQr.WarehouseId,
                                product_id = selectedProduct.Id,
                                company_id = GlobalSettings.CurrentCompanyId
                            }
                        });
                        if (linkResponse == null || !linkResponse.Success)
                        {
                            slotForThisQr.IsFull = false;
                            MessageBox.Show($"Depo-ürün bağlantısı oluşturulamadı: {linkResponse?.Message}\n{printed} etiket oluşturuldu, kalan {actualPrint - printed} etiket basılmadı.", "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
                            return;
                        }
                        assignedWarehouseIds.Add(slotForThisQr.WarehouseId);
                    }

                    // The record carries status "Boşta" and the slot id; the physical print is
                    // attempted only after this save succeeds.
                    var qrResponse = await ApiService.ExecuteAsync<object>(new ApiRequest { Action = "create", Table = "qr_codes", Data = qrRec });
                    if (qrResponse == null || !qrResponse.Success)
                    {
                        slotForThisQr.IsFull = false;
                        MessageBox.Show($"Etiket kaydı oluşturulamadı: {qrResponse?.Message}\n{printed} etiket oluşturuldu, kalan {actualPrint - printed} etiket basılmadı.", "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }

                    // Skips sending when no port is saved or the port setting holds its
                    // placeholder text.
                    if (!string.IsNullOrEmpty(comPort) && comPort != "COM Port Bulunamadı")
                    {
                        try
                        {
                            var zpl = BuildZplLabel(qrData, selectedProduct.Name, selectedProduct.ColorName ?? "", qty, GlobalSettings.CurrentCompanyName);
                            // Each label opens and closes its own port at the saved baud rate with
                            // 8 data bits, no parity and one stop bit; the using declaration
                            // disposes the port even if Write throws.
                            using var port = new SerialPort(comPort, baudRate, Parity.None, 8, StopBits.One);
                            port.ReadTimeout = 500;
                            port.WriteTimeout = 3000;
                            port.Encoding = System.Text.Encoding.UTF8; // ^CI28: Türkçe harfler UTF-8 ile gider
                            port.Open();
                            port.Write(zpl);
                            port.Close();
                        }
                        catch (Exception comEx)
                        {
                            // A send failure only warns: the QR record already exists, so the
                            // label still counts as printed and the loop goes on.
                            MessageBox.Show($"COM port gönderim hatası ({comPort}): {comEx.Message}\nDiğer etiketler oluşturulmaya devam edilecek.", "Port Uyarısı", MessageBoxButton.OK, MessageBoxImage.Warning);
                        }
                    }

                    // Counts labels whose QR record was saved, whether or not the port send
                    // worked.
                    printed++;
                }

                MessageBox.Show($"{printed} adet etiket başarıyla oluşturuldu ve slotlara atandı." +
                    (string.IsNullOrEmpty(comPort) ? "\n\nNOT: COM port ayarı bulunamadı. Fiziksel baskı yapılmadı." : "\nCOM Port: " + comPort),
                    "Başarılı", MessageBoxButton.OK, MessageBoxImage.Information);

                // Resets the form; clearing the selection also empties the preview.
                TxtQuantity.Text = "";
                TxtPrintCount.Text = "1";
                CmbProducts.SelectedItem = null;
                UpdateQrPreview();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Baskı sırasında hata oluştu: " + ex.Message, "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                BtnPrint.IsEnabled = true;
            }
        }

        /// <summary>
        /// Builds one ZPL label. ^XA and ^XZ frame it, ^CI28 selects UTF-8 to match the port
        /// encoding, and ^PW800 with ^LL480 set an 800 by 480 dot area, which is 100 by 60 mm at 8
        /// dots per mm, the same size as the preview.
        /// </summary>
        private static string BuildZplLabel(string qrData, string productName, string color, decimal quantity, string companyName)
        {
            // Texts are cut to fixed lengths so they fit beside the separator; a 35-character
            // company name keeps its first 30 characters.
            string comp = companyName.Length > 30 ? companyName[..30] : companyName;
            string prod = productName.Length > 28 ? productName[..28] : productName;
            string clr = color.Length > 20 ? color[..20] : color;

            // ^BQN,2,5 draws a model 2 QR code at magnification 5, and the MA prefix in ^FD sets
            // medium error correction with automatic data mode. The code text sits below it at y
            // 220, the separator is a 2-dot line at x 240 and the text fields start at x 260.
            // Unlike the preview, the printed label also adds the print date.
            return
                "^XA^CI28^PW800^LL480" +
                // --- Sol panel: QR kod + qrData altında ---
                $"^FO20,20^BQN,2,5^FDMA,{qrData}^FS" +
                $"^FO20,220^A0N,18,18^FD{qrData}^FS" +
                // --- Ayraç çizgisi ---
                $"^FO240,10^GB2,460,2^FS" +
                $"^FO260,20^A0B,0,0^FS" +
                $"^FO260,20^A0N,26,26^FD{comp}^FS" +
                $"^FO260,65^A0N,22,22^FDUrun: {prod}^FS" +
                $"^FO260,100^A0N,22,22^FDRenk: {clr}^FS" +
                $"^FO260,135^A0N,22,22^FDMiktar: {quantity:0.##}^FS" +
                $"^FO260,170^A0N,20,20^FDTarih: {DateTime.Now:dd.MM.yyyy}^FS" +
                // Alt çizgi
                $"^FO250,220^GB550,2,2^FS" +
                "^XZ";
        }
    }
}

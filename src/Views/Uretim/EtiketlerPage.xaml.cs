/*
 * Loads products, warehouses, slots and QR codes from the API one after another, then joins each
 * QR record with its product name and "warehouse - slot" name, and binds the rows to DgLabels.
 * Each row's buttons either open a preview overlay or print. The preview builds a two-column label
 * layout in code, and printing sends the QR text to a serial port read from comport.txt. Opening a
 * preview stores the row in _currentPreviewLabel; the overlay's print button uses it and the close
 * button clears it. Products, warehouses and slots must be cached before the QR rows are joined,
 * because the joins read only these lists.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO.Ports;
using System.Linq;
using System.Text.Json.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Depo_ve_Üretim_Takip.Models;
using Depo_ve_Üretim_Takip.Services;

namespace Depo_ve_Üretim_Takip.Views.Uretim
{
    public partial class EtiketlerPage : Page
    {
        /// <summary>
        /// Bound to DgLabels. It is emptied and refilled, newest first, every time the QR load
        /// succeeds.
        /// </summary>
        private ObservableCollection<QrCodeDisplayItem> _labels = new();
        /// <summary>
        /// Holds the row shown in the preview overlay, or null when no preview is open.
        /// BtnModalPrint_Click reads it.
        /// </summary>
        private QrCodeDisplayItem? _currentPreviewLabel;
        /// <summary>
        /// Product cache used for the name join and, in ShowPreviewModal, for the colour lookup. If
        /// the request fails it stays empty, and names and colours come out blank or as a dash.
        /// </summary>
        private List<Product> _allProducts = new();
        private List<WarehouseSlot> _allSlots = new();
        private List<Warehouse> _allWarehouses = new();

        public EtiketlerPage()
        {
            InitializeComponent();
            // Called without await, so the page appears before any data arrives. All errors are
            // caught inside LoadDataAsync.
            LoadDataAsync();
        }

        /// <summary>
        /// async void because it is started from the constructor. Each cache is replaced only when
        /// its request succeeds with data. Any exception stops the loads still to come and shows a
        /// single error message.
        /// </summary>
        private async void LoadDataAsync()
        {
            try
            {
                // Ürünleri önbelleğe al
                var productRes = await ApiService.ExecuteAsync<List<Product>>(new ApiRequest
                {
                    Action = "getAll",
                    Table = "products",
                    CompanyId = GlobalSettings.CurrentCompanyId
                });
                if (productRes != null && productRes.Success && productRes.Data != null)
                {
                    _allProducts = productRes.Data;
                }

                // Depoları ve alanları önbelleğe al
                var warehouseRes = await ApiService.ExecuteAsync<List<Warehouse>>(new ApiRequest
                {
                    Action = "getAll",
                    Table = "warehouses",
                    CompanyId = GlobalSettings.CurrentCompanyId
                });
                if (warehouseRes != null && warehouseRes.Success && warehouseRes.Data != null)
                {
                    _allWarehouses = warehouseRes.Data;
                }

                var slotRes = await ApiService.ExecuteAsync<List<WarehouseSlot>>(new ApiRequest
                {
                    Action = "getAll",
                    Table = "warehouse_slots",
                    CompanyId = GlobalSettings.CurrentCompanyId
                });
                if (slotRes != null && slotRes.Success && slotRes.Data != null)
                {
                    _allSlots = slotRes.Data;
                }

                // QR Kodları yükle
                var qrRes = await ApiService.ExecuteAsync<List<QrCode>>(new ApiRequest
                {
                    Action = "getAll",
                    Table = "qr_codes",
                    CompanyId = GlobalSettings.CurrentCompanyId
                });
                // When the QR request fails, _labels and the grid binding are left unchanged.
                if (qrRes != null && qrRes.Success && qrRes.Data != null)
                {
                    _labels.Clear();
                    // Highest Id first, so Ids 3, 7, 5 appear as 7, 5, 3.
                    foreach (var qr in qrRes.Data.OrderByDescending(q => q.Id))
                    {
                        // Copies the stored QR fields. ProductName and WarehouseName are filled in
                        // below from the caches.
                        var displayItem = new QrCodeDisplayItem
                        {
                            Id = qr.Id,
                            CompanyId = qr.CompanyId,
                            QrData = qr.QrData,
                            ProductId = qr.ProductId,
                            Quantity = qr.Quantity,
                            Status = qr.Status,
                            UserId = qr.UserId,
                            WarehouseSlotId = qr.WarehouseSlotId,
                            CreatedAt = qr.CreatedAt
                        };

                        // Linear search of the cache. A product that is not found leaves
                        // ProductName at its default.
                        var prod = _allProducts.FirstOrDefault(p => p.Id == displayItem.ProductId);
                        if (prod != null) displayItem.ProductName = prod.Name;
                        
                        if (displayItem.WarehouseSlotId.HasValue)
                        {
                            var slot = _allSlots.FirstOrDefault(s => s.Id == displayItem.WarehouseSlotId.Value);
                            if (slot != null)
                            {
                                var wh = _allWarehouses.FirstOrDefault(w => w.Id == slot.WarehouseId);
                                // A missing warehouse still gives the slot part, e.g. " - Alan 4";
                                // with a warehouse named "Ana" the result is "Ana - Alan 4". A
                                // slot that is not found leaves WarehouseName unset.
                                displayItem.WarehouseName = (wh != null ? wh.Name : "") + " - Alan " + slot.SlotNumber;
                            }
                        }
                        
                        _labels.Add(displayItem);
                    }
                    // Binding the same ObservableCollection again is harmless, and later Clear and
                    // Add calls update the grid directly.
                    DgLabels.ItemsSource = _labels;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Veriler yüklenirken hata oluştu: " + ex.Message, "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }



        private void BtnPreview_Click(object sender, RoutedEventArgs e)
        {
            // The button's DataContext is the grid row it belongs to. Any other sender is ignored.
            if (sender is Button btn && btn.DataContext is QrCodeDisplayItem label)
            {
                _currentPreviewLabel = label;
                ShowPreviewModal(label);
            }
        }

        private void ShowPreviewModal(QrCodeDisplayItem label)
        {
            // Removes the previous preview's elements and row and column definitions, so opening
            // the preview again does not stack layouts.
            InnerLabelGrid.Children.Clear();
            InnerLabelGrid.RowDefinitions.Clear();
            InnerLabelGrid.ColumnDefinitions.Clear();

            // Standard 10x6cm proportional size
            LabelContainer.Width = 378;
            // At 96 units per inch, 10 cm is 10 / 2.54 × 96 ≈ 378 and 6 cm is 6 / 2.54 × 96 ≈
            // 226.8.
            LabelContainer.Height = 226.8;

            // 1. Sol Taraf: QR ve Altındaki ID
            var qrImage = new Image
            {
                Source = QrGeneratorService.GenerateQrImage(label.QrData),
                Stretch = System.Windows.Media.Stretch.Uniform,
            };
            
            var idText = new TextBlock
            {
                Text = label.QrData,
                FontSize = 12,
                FontFamily = new FontFamily("Consolas"),
                HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                Margin = new Thickness(0, 5, 0, 0)
            };

            var leftPanel = new StackPanel
            {
                HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                VerticalAlignment = System.Windows.VerticalAlignment.Center
            };
            leftPanel.Children.Add(qrImage);
            leftPanel.Children.Add(idText);

            // The Viewbox scales the QR image and its text to fit the left half, whatever the
            // length of QrData.
            var leftViewbox = new Viewbox { Child = leftPanel, Margin = new Thickness(10) };

            // 2. Sağ Taraf: Firma Adı, Geniş Listeleme
            var rightPanel = new StackPanel
            {
                VerticalAlignment = System.Windows.VerticalAlignment.Center,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Center
            };

            rightPanel.Children.Add(new TextBlock
            {
                Text = string.IsNullOrEmpty(GlobalSettings.CurrentCompanyName) ? "Firma Adı" : GlobalSettings.CurrentCompanyName,
                FontWeight = System.Windows.FontWeights.Bold,
                FontSize = 18,
                Margin = new Thickness(0, 0, 0, 5)
            });

            rightPanel.Children.Add(new TextBlock
            {
                Text = "Ürün: " + label.ProductName,
                FontSize = 14,
                Margin = new Thickness(0, 0, 0, 2)
            });
            
            var prod = _allProducts.FirstOrDefault(p => p.Id == label.ProductId);
            // Shows a dash when the product is not in the cache or has no colour name.
            var colorText = prod != null && !string.IsNullOrEmpty(prod.ColorName) ? prod.ColorName : "—";
            rightPanel.Children.Add(new TextBlock
            {
                Text = "Renk: " + colorText,
                FontSize = 14,
                Margin = new Thickness(0, 0, 0, 2)
            });

            rightPanel.Children.Add(new TextBlock
            {
                Text = $"Miktar: {label.Quantity}",
                FontSize = 14,
                Margin = new Thickness(0, 0, 0, 8)
            });

            rightPanel.Children.Add(new TextBlock
            {
                Text = "Depo Alanı: " + label.WarehouseName,
                FontSize = 12,
                FontWeight = System.Windows.FontWeights.SemiBold,
                Foreground = System.Windows.Media.Brushes.DarkSlateGray
            });

            // Scales the text block to fit the right half, so long product or warehouse names
            // shrink rather than overflow.
            var rightViewbox = new Viewbox { Child = rightPanel, Margin = new Thickness(10) };

            // Define 3 columns: Left Half, Divider, Right Half
            InnerLabelGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });   // left half
            // The Auto column is only as wide as the 1-unit divider. The two star columns on
            // either side share the remaining width equally.
            InnerLabelGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });                         // divider
            InnerLabelGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });   // right half

            // Add divider line
            var divider = new Rectangle
            {
                Width = 1,
                Fill = System.Windows.Media.Brushes.Black,
                Margin = new Thickness(0, 5, 0, 5)
            };

            // The columns are set as attached properties and read by the Grid at layout time, so
            // setting them before the elements are added works.
            Grid.SetColumn(leftViewbox, 0);
            Grid.SetColumn(divider, 1);
            Grid.SetColumn(rightViewbox, 2);

            InnerLabelGrid.Children.Add(leftViewbox);
            InnerLabelGrid.Children.Add(divider);
            InnerLabelGrid.Children.Add(rightViewbox);

            // The overlay stays up until BtnClosePreview_Click or BtnModalPrint_Click hides it.
            PreviewModal.Visibility = Visibility.Visible;
        }

        private void BtnClosePreview_Click(object sender, RoutedEventArgs e)
        {
            PreviewModal.Visibility = Visibility.Collapsed;
            // Clearing this keeps BtnModalPrint_Click from printing a label whose preview has been
            // closed.
            _currentPreviewLabel = null;
        }

        private void BtnPrint_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button btn && btn.DataContext is QrCodeDisplayItem label)
            {
                PrintLabel(label);
            }
        }

        private void BtnModalPrint_Click(object sender, RoutedEventArgs e)
        {
            // Does nothing when no preview has been opened or it was closed. After printing,
            // _currentPreviewLabel stays set until the close button is used.
            if (_currentPreviewLabel != null)
            {
                PrintLabel(_currentPreviewLabel);
                PreviewModal.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Reads comport.txt next to the executable: the first line is the port name, the optional
        /// second line the baud rate. A missing file or a non-numeric second line keeps 9600. Only
        /// the raw QrData text is sent, not the previewed layout.
        /// </summary>
        private void PrintLabel(QrCodeDisplayItem label)
        {
            var portPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "comport.txt");
            string? port = null;
            int baudRate = 9600; // Default baud rate

            if (System.IO.File.Exists(portPath))
            {
                var lines = System.IO.File.ReadAllLines(portPath);
                if (lines.Length >= 1)
                {
                    port = lines[0];
                }
                if (lines.Length >= 2 && int.TryParse(lines[1], out int br))
                {
                    baudRate = br;
                }
            }

            // An empty port line, or that exact literal text, counts as no port configured and
            // shows the settings warning.
            if (!string.IsNullOrEmpty(port) && port != "COM Port Bulunamadı")
            {
                try
                {
                    // The using block releases the port even when Open or WriteLine throws.
                    using (var serialPort = new SerialPort(port, baudRate))
                    {
                        serialPort.Open();
                        // WriteLine adds the port's NewLine string after the data.
                        serialPort.WriteLine(label.QrData);
                        // Closed before the message box, so the port is free while the dialog
                        // waits for the user.
                        serialPort.Close();
                        MessageBox.Show($"{label.QrData} başarıyla COM porta gönderildi.", "Başarılı", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
                catch (Exception ex)
                {
                    // Failures to open or write, such as a busy or missing port, show a warning
                    // that names the port. Nothing is retried.
                    MessageBox.Show($"COM port gönderim hatası ({port}): {ex.Message}", "Port Uyarısı", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
            else
            {
                MessageBox.Show($"COM port ayarı bulunamadı. Lütfen cihaz ayarlarından kontrol ediniz.", "Hata", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }
    }
}

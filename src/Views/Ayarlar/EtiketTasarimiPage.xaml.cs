/*
 * Previews and stores the label layout: a width and height in millimetres plus an orientation
 * index, all kept in GlobalSettings. UpdatePreview turns the entered sizes into a pixel-sized
 * container and rebuilds a sample label from scratch. The sample has a QR image from
 * QrGeneratorService with its readable text and a stack of product lines, placed side by side or
 * stacked depending on the orientation. The preview is first drawn on Loaded and is redrawn on an
 * orientation change or Apply. Save parses the same fields and writes them back to GlobalSettings
 * without redrawing.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Depo_ve_Üretim_Takip.Services;

namespace Depo_ve_Üretim_Takip.Views.Ayarlar
{
    public partial class EtiketTasarimiPage : Page
    {
        public EtiketTasarimiPage()
        {
            InitializeComponent();
            TxtWidth.Text = GlobalSettings.LabelWidthMm.ToString();
            TxtHeight.Text = GlobalSettings.LabelHeightMm.ToString();
            CmbOrientation.SelectedIndex = GlobalSettings.LabelOrientation;
            // The first preview waits for Loaded, so the SelectionChanged raised by setting
            // SelectedIndex above can be ignored.
            Loaded += (s, e) => UpdatePreview();
        }

        private void CmbOrientation_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Setting SelectedIndex in the constructor raises this event before the page is
            // loaded. The guard skips that call and leaves the first drawing to the Loaded
            // handler.
            if (IsLoaded)
                UpdatePreview();
        }

        private void BtnApply_Click(object sender, RoutedEventArgs e)
        {
            UpdatePreview();
        }

        private void UpdatePreview()
        {
            // Both sizes must parse as doubles. If either fails, the warning is shown and the
            // current preview is left as it was.
            if (!double.TryParse(TxtWidth.Text, out double widthMm) || !double.TryParse(TxtHeight.Text, out double heightMm))
            {
                MessageBox.Show("Lütfen genişlik ve yükseklik için geçerli sayısal değerler girin.", "Uyarı", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // WPF uses 96 DPI. 1 mm equals ~3.78 pixels.
            double scale = 3.78;
            // With the 3.78 factor, a 50 x 30 mm label becomes 189 x 113.4 pixels.
            LabelContainer.Width = widthMm * scale;
            LabelContainer.Height = heightMm * scale;

            // Each call rebuilds the label completely, so the existing elements are removed before
            // new ones are added.
            InnerLabelGrid.Children.Clear();

            // Clear and build grid definitions
            InnerLabelGrid.RowDefinitions.Clear();
            // The definitions are cleared too, because one orientation uses columns and the other
            // uses rows. Leftovers from the previous layout would split the grid into extra cells.
            InnerLabelGrid.ColumnDefinitions.Clear();

            // Index 0 selects the side-by-side layout. Any other index, including -1 when nothing
            // is selected, uses the stacked layout.
            bool isVertical = CmbOrientation.SelectedIndex == 0;

            // 1. Sample Element Generation
            string sampleQrContent = "qr-123456789";
            
            // Element A: QR Code (Using the exact application QR generation service)
            Image sampleQr = new Image 
            { 
                Source = QrGeneratorService.GenerateQrImage(sampleQrContent),
                Stretch = Stretch.Uniform 
            };

            // QR Code Readable text below QR Code
            TextBlock sampleQrText = new TextBlock 
            { 
                Text = sampleQrContent, 
                FontSize = 12, 
                FontFamily = new FontFamily("Consolas"),
                HorizontalAlignment = HorizontalAlignment.Center, 
                Margin = new Thickness(0, 5, 0, 0) 
            };

            StackPanel qrStack = new StackPanel 
            { 
                HorizontalAlignment = HorizontalAlignment.Center, 
                VerticalAlignment = VerticalAlignment.Center 
            };
            qrStack.Children.Add(sampleQr);
            qrStack.Children.Add(sampleQrText);

            // The Viewbox scales the QR stack to fit its grid cell, so the sample stays whole at
            // any entered label size.
            Viewbox qrBox = new Viewbox 
            { 
                Child = qrStack, 
                Margin = new Thickness(10) 
            };

            // Element B: Product Details
            StackPanel textStack = new StackPanel 
            { 
                VerticalAlignment = VerticalAlignment.Center, 
                HorizontalAlignment = HorizontalAlignment.Center 
            };

            // Falls back to a placeholder company name when none is set, for example before a
            // license has been validated.
            textStack.Children.Add(new TextBlock
            {
                Text = string.IsNullOrEmpty(GlobalSettings.CurrentCompanyName) ? "Firma Adı" : GlobalSettings.CurrentCompanyName,
                FontWeight = FontWeights.Bold,
                FontSize = 18,
                Margin = new Thickness(0, 0, 0, 5)
            });

            textStack.Children.Add(new TextBlock
            {
                Text = "Ürün: Örnek Ürün Modeli",
                FontSize = 14,
                Margin = new Thickness(0, 0, 0, 2)
            });

            textStack.Children.Add(new TextBlock
            {
                Text = "Renk/Varyant: Siyah",
                FontSize = 14,
                Margin = new Thickness(0, 0, 0, 2)
            });

            textStack.Children.Add(new TextBlock
            {
                Text = "Miktar: 100 Adet",
                FontSize = 14,
                Margin = new Thickness(0, 0, 0, 8)
            });

            textStack.Children.Add(new TextBlock
            {
                Text = "Depo Alanı: [Otomatik Atanacak]",
                FontSize = 12,
                FontWeight = FontWeights.SemiBold,
                Foreground = Brushes.DarkSlateGray
            });

            // The text sits in its own Viewbox, so the fixed font sizes shrink or grow with the
            // cell instead of being clipped.
            Viewbox textBox = new Viewbox 
            { 
                Child = textStack, 
                Margin = new Thickness(10) 
            };

            // 2. Layout Arrangement depending on orientation
            if (isVertical)
            {
                // Vertical orientation: QR on Left, Text on Right, Divider in the middle
                InnerLabelGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                // The Auto middle column takes only the width of the 1-pixel divider, and the two
                // star columns split the rest equally between the QR code and the text.
                InnerLabelGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                InnerLabelGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                Rectangle divider = new Rectangle 
                { 
                    Width = 1, 
                    Fill = Brushes.Black, 
                    Margin = new Thickness(0, 5, 0, 5) 
                };

                Grid.SetColumn(qrBox, 0);
                Grid.SetColumn(divider, 1);
                Grid.SetColumn(textBox, 2);

                InnerLabelGrid.Children.Add(qrBox);
                InnerLabelGrid.Children.Add(divider);
                InnerLabelGrid.Children.Add(textBox);
            }
            else
            {
                // Horizontal orientation: Text on Top, Divider in the middle, QR on Bottom
                InnerLabelGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                // The same split as the side-by-side case, turned into rows: the Auto row holds
                // the divider and the two star rows share the remaining height.
                InnerLabelGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                InnerLabelGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

                Rectangle divider = new Rectangle 
                { 
                    Height = 1, 
                    Fill = Brushes.Black, 
                    Margin = new Thickness(5, 0, 5, 0) 
                };

                // Align text to the center in horizontal layout for clear catalog labels
                foreach (UIElement child in textStack.Children)
                {
                    // Every child added to textStack above is a TextBlock, so each line gets
                    // centred text.
                    if (child is TextBlock tb)
                        tb.TextAlignment = TextAlignment.Center;
                }

                // The cell assignment decides where each element appears; the order in which
                // children are added does not.
                Grid.SetRow(textBox, 0);
                Grid.SetRow(divider, 1);
                Grid.SetRow(qrBox, 2);

                InnerLabelGrid.Children.Add(textBox);
                InnerLabelGrid.Children.Add(divider);
                InnerLabelGrid.Children.Add(qrBox);
            }
        }

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            // The fields are parsed again rather than reusing preview values, so whatever is typed
            // now is what gets saved, even if Apply was never pressed.
            if (!double.TryParse(TxtWidth.Text, out double widthMm) || !double.TryParse(TxtHeight.Text, out double heightMm))
            {
                MessageBox.Show("Lütfen genişlik ve yükseklik için geçerli sayısal değerler girin.", "Uyarı", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            GlobalSettings.LabelWidthMm = widthMm;
            GlobalSettings.LabelHeightMm = heightMm;
            GlobalSettings.LabelOrientation = CmbOrientation.SelectedIndex;
            // Save is called once, after all three values are set, so they are written together.
            GlobalSettings.Save();

            MessageBox.Show("Etiket tasarım ayarları (Boyut ve Oryantasyon) başarıyla kaydedildi.", "Başarılı", MessageBoxButton.OK, MessageBoxImage.Information);
        }
    }
}

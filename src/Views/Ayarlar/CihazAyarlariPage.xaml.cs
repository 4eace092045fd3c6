/*
 * Lets the user pick a serial port and baud rate for a label printer, save them to GlobalSettings,
 * and send a test label. The constructor fills the port list before applying saved settings,
 * because LoadSettings only selects a saved port that is already in that list. When no port
 * exists, a placeholder item is shown and the list disabled. Both button handlers reject that
 * placeholder or an empty selection, and fall back to 9600 baud when the selected text is missing
 * or not numeric.
 */
using System;
using System.IO.Ports;
using System.Windows;
using System.Windows.Controls;

namespace Depo_ve_Üretim_Takip.Views.Ayarlar;

public partial class CihazAyarlariPage : Page
{
    public CihazAyarlariPage()
    {
        InitializeComponent();
        LoadPorts();
        LoadSettings();
    }

    private void LoadPorts()
    {
        try
        {
            string[] ports = SerialPort.GetPortNames();
            foreach (var port in ports)
                CmbPorts.Items.Add(port);

            if (CmbPorts.Items.Count > 0)
                CmbPorts.SelectedIndex = 0;
            else
            {
                // This text must stay identical to the strings compared in BtnSave_Click and
                // BtnTest_Click, which treat it as "no port".
                CmbPorts.Items.Add("COM Port Bulunamadı");
                CmbPorts.SelectedIndex = 0;
                CmbPorts.IsEnabled = false;
            }
        }
        catch { }
    }

    private void LoadSettings()
    {
        // Kaydedilmiş ayarları yükle
        string savedPort = GlobalSettings.SavedComPort;
        int savedBaud = GlobalSettings.SavedBaudRate;

        if (!string.IsNullOrEmpty(savedPort) && CmbPorts.Items.Contains(savedPort))
            CmbPorts.SelectedItem = savedPort;

        foreach (ComboBoxItem item in CmbBaudRate.Items)
        {
            // Matching is by text, so a saved 115200 selects the item whose Content reads
            // "115200"; if no item matches, the selection set in XAML stays.
            if (item.Content?.ToString() == savedBaud.ToString())
            {
                item.IsSelected = true;
                break;
            }
        }
    }

    private void BtnSave_Click(object sender, RoutedEventArgs e)
    {
        string port = CmbPorts.SelectedItem?.ToString() ?? "";
        string baud = (CmbBaudRate.SelectedItem as ComboBoxItem)?.Content?.ToString() ?? "9600";

        if (port == "COM Port Bulunamadı" || string.IsNullOrEmpty(port))
        {
            MessageBox.Show("Geçerli bir port seçilmedi.", "Uyarı",
                MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        GlobalSettings.SavedComPort = port;
        // Unparseable baud text such as "abc" is stored as 9600, while the message below still
        // shows the raw text.
        GlobalSettings.SavedBaudRate = int.TryParse(baud, out var b) ? b : 9600;
        GlobalSettings.Save();

        MessageBox.Show($"Cihaz ayarları kaydedildi.\nPort: {port}  |  Baud: {baud}",
            "Başarılı", MessageBoxButton.OK, MessageBoxImage.Information);
    }

    private void BtnTest_Click(object sender, RoutedEventArgs e)
    {
        string port = CmbPorts.SelectedItem?.ToString() ?? "";
        string baud = (CmbBaudRate.SelectedItem as ComboBoxItem)?.Content?.ToString() ?? "9600";

        if (port == "COM Port Bulunamadı" || string.IsNullOrEmpty(port))
        {
            MessageBox.Show("Lütfen önce bir port seçin.", "Uyarı",
                MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        // The label is 800 by 480 dots (^PW, ^LL). It has a QR code and its text on the left, a
        // vertical rule at x=240, and product lines on the right ending with today's date.
        int br = int.TryParse(baud, out var bv) ? bv : 9600;

        // Test etiketi ZPL (800x480)
        string zpl = "^XA^PW800^LL480" +
                     "^FO20,20^BQN,2,5^FDMA,TEST-QR-001^FS" +
                     "^FO20,220^A0N,18,18^FDTEST-QR-001^FS" +
                     "^FO240,10^GB2,460,2^FS" +
                     "^FO260,20^A0N,26,26^FDDepo Takip^FS" +
                     "^FO260,65^A0N,22,22^FDUrun: TEST URUN^FS" +
                     "^FO260,100^A0N,22,22^FDRenk: Kirmizi^FS" +
                     "^FO260,135^A0N,22,22^FDMiktar: 10^FS" +
                     $"^FO260,170^A0N,20,20^FDTarih: {System.DateTime.Now:dd.MM.yyyy}^FS" +
                     "^FO250,220^GB550,2,2^FS" +
                     "^XZ";

        try
        {
            // The using declaration disposes the port even when Open or Write throws. The 3000 ms
            // WriteTimeout turns a blocked write into an exception, which the catch reports.
            using var sp = new SerialPort(port, br);
            sp.WriteTimeout = 3000;
            sp.Open();
            sp.Write(zpl);
            sp.Close();
            MessageBox.Show($"Test etiketi {port} portuna gönderildi.", "Test Başarılı",
                MessageBoxButton.OK, MessageBoxImage.Information);
        }
        catch (Exception ex)
        {
            MessageBox.Show($"Gönderim hatası ({port}): {ex.Message}", "Hata",
                MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }
}

/*
 * Gates the application behind a license check. The window prefills the saved key and shows this
 * machine's hardware ID, then sends both to the API with the "validateLicense" action. On a valid
 * answer it stores the key and company in GlobalSettings before opening LoginWindow. The verify
 * button and Enter in the key box both run the same ValidateAsync path, and SetBusy brackets each
 * request so the button stays disabled while it is pending.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Depo_ve_Üretim_Takip.Models;
using Depo_ve_Üretim_Takip.Services;

namespace Depo_ve_Üretim_Takip.Views.Auth
{
    public partial class LicenseWindow : Window
    {
        public LicenseWindow()
        {
            InitializeComponent();

            // Load saved license key if exists
            GlobalSettings.Load();
            if (!string.IsNullOrEmpty(GlobalSettings.LicenseKey))
                TxtLicenseKey.Text = GlobalSettings.LicenseKey;

            // Show HWID
            TbHWID.Text = HardwareId.Get();
        }

        /// <summary>
        /// Shows the invalid-license warning message.
        /// </summary>
        public void ShowInvalidLicenseMessage(string reason)
        {
            // Gives callers outside this window the same failure styling; the reason they pass is
            // shown after the fixed prefix.
            ShowMessage(
                $"⚠ Lisans geçersiz: {reason}\n" +
                "Lütfen lisans anahtarınızı yeniden doğrulayın.",
                success: false);
        }

        // ==============================================================
        // LİSANS DOĞRULAMA
        // ==============================================================
        private async void BtnVerify_Click(object sender, RoutedEventArgs e)
        {
            await ValidateAsync();
        }

        private async void TxtLicenseKey_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
                await ValidateAsync();
        }

        private async Task ValidateAsync()
        {
            // The key is trimmed and upper-cased, so " abc-1 " is both sent and stored as "ABC-1".
            // A blank or whitespace-only entry becomes empty and is rejected before any request is
            // made.
            string key = TxtLicenseKey.Text.Trim().ToUpper();
            if (string.IsNullOrEmpty(key))
            {
                ShowMessage("Lütfen lisans anahtarı giriniz.", false);
                return;
            }

            SetBusy(true);
            HideMessage();
            // Hides the success panel from an earlier attempt, so stale company details are not
            // shown during a new request.
            BrdSuccess.Visibility = Visibility.Collapsed;

            try
            {
                string hwid = HardwareId.Get();
                var result = await ApiService.ExecuteAsync<LicenseValidationResult>(new ApiRequest
                {
                    Action = "validateLicense",
                    Data = new { licenseKey = key, hwid = hwid }
                });

                // Both the response and its payload must report success. A call that succeeds but
                // whose payload says IsValid is false takes the failure branch.
                if (result?.Success == true && result.Data?.IsValid == true)
                {
                    // Persist the license key
                    GlobalSettings.LicenseKey = key;
                    GlobalSettings.CurrentCompanyId = result.Data.CompanyId;
                    GlobalSettings.CurrentCompanyName = result.Data.CompanyName ?? "";
                    // The key and company are saved before the UI changes, so they are persisted
                    // even though this window closes moments later.
                    GlobalSettings.Save();

                    TbSuccessCompany.Text = result.Data.CompanyName ?? "";
                    TbSuccessLicense.Text = $"Lisans: {key}";
                    TbSuccessExpiry.Text  = "Lisans geçerli.";
                    BrdSuccess.Visibility = Visibility.Visible;

                    ShowMessage("✓ Lisans doğrulandı. Giriş ekranı açılıyor...", true);
                    // Keeps the confirmation visible for 1.2 seconds before switching windows.
                    await Task.Delay(1200);

                    new LoginWindow().Show();
                    Close();
                }
                else
                {
                    // Uses the payload's message first, then the response's message, and finally a
                    // default text when both are null.
                    string msg = result?.Data?.Message ?? result?.Message ?? "Geçersiz lisans anahtarı.";
                    ShowMessage($"{msg}", false);
                }
            }
            catch (Exception ex)
            {
                ShowMessage($"Bağlantı hatası: {ex.Message}", false);
            }
            finally
            {
                // Runs on every path, including the success path after Close.
                SetBusy(false);
            }
        }

        // ==============================================================
        // UI Helpers
        // ==============================================================
        private void SetBusy(bool busy)
        {
            BtnVerify.IsEnabled = !busy;
            BtnVerify.Content = busy ? "Doğrulanıyor..." : "DOĞRULA";
        }

        private void ShowMessage(string msg, bool success)
        {
            // The icon glyph and brush are chosen from the success flag, and the message text
            // reuses the icon's brush so the two always match.
            TbMessageIcon.Text = success ? "\uE73E" : "\uE783";
            TbMessageIcon.Foreground = success
                ? new SolidColorBrush(Color.FromRgb(0x27, 0xAE, 0x60))
                : new SolidColorBrush(Color.FromRgb(0xE7, 0x4C, 0x3C));
            TbMessage.Text = msg;
            TbMessage.Foreground = TbMessageIcon.Foreground;
            BrdMessage.Visibility = Visibility.Visible;
        }

        private void HideMessage() => BrdMessage.Visibility = Visibility.Collapsed;

        private void TitleBar_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove is only valid while the left button is held, so presses of other buttons
            // are ignored.
            if (e.LeftButton == MouseButtonState.Pressed)
                DragMove();
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            // Shuts down the whole application, not just this window, so closing here exits
            // without ever reaching login.
            Application.Current.Shutdown();
        }
    }
}

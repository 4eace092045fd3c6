/*
 * Main application window: a frame shows one page at a time, sidebar sections are shown or hidden
 * by the current user's permissions, and a custom title bar, live clock and update bar sit around
 * them. The constructor loads the logo, starts the clock, applies permissions, opens the dashboard
 * and starts an update check without awaiting it. When the check finds a release it is stored in
 * _pendingUpdate and the update bar appears. The update-now button downloads it, and after a
 * successful download the button is rewired to restart and apply it. Logging out clears the shared
 * GlobalSettings user fields and returns to the login window.
 */
using System;

using System.IO;
using System.Net.Http;
using System.Text.Json;

using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Windows.Input;
using Velopack;
using Depo_ve_Üretim_Takip.Views.Auth;
using Depo_ve_Üretim_Takip.Views.Ayarlar;
using Depo_ve_Üretim_Takip.Views.Dashboard;
using Depo_ve_Üretim_Takip.Views.Depo;
using Depo_ve_Üretim_Takip.Services;
using Depo_ve_Üretim_Takip.Views.Musteri;
using Depo_ve_Üretim_Takip.Views.Personel;
using Depo_ve_Üretim_Takip.Views.QR;
using Depo_ve_Üretim_Takip.Views.Stok;
using Depo_ve_Üretim_Takip.Views.Uretim;
using Depo_ve_Üretim_Takip.Views.Urun;



namespace Depo_ve_Üretim_Takip;

public partial class MainWindow : Window
{
    // Pending update info — set by CheckForUpdatesAsync, consumed by BtnUpdateNow_Click
    private	UpdateInfo? _pendingUpdate;

    /// <summary>
    /// A DispatcherTimer raises Tick on the window's dispatcher thread, so the tick handler can
    /// write to txtDateTime directly.
    /// </summary>
    private readonly DispatcherTimer _clock = new DispatcherTimer();

	public	MainWindow()
	{
		// Must run first: every later step reads or writes named XAML elements, which exist only
		// after InitializeComponent.
		InitializeComponent();
		LoadLogo();
		StartClock();
		ApplyPermissions();
		Navigate(new DashboardPage(), "Dashboard");
		// The task is discarded so the window opens without waiting for the network;
		// CheckForUpdatesAsync catches its own exceptions, so none escape from the discarded task.
		_ = CheckForUpdatesAsync();
	}

    // ── Logo ──────────────────────────────────────────────────────
    private void LoadLogo()
    {
        // Any failure in locating or decoding the image is swallowed by the empty catch below,
        // leaving the logo blank instead of stopping window construction.
        try
        {
            if (ImgLogo.Source != null)   // Source already set in XAML
                return;

            // Try multiple paths to find logo
            string[] paths = 
            {
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Assets", "logo.png"),
				Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "Assets", "logo.png"),
                @"d:\program kod dosyaları\Depo ve Üretim Takip\Assets\logo.png"
			};

			// Candidates are tried in array order: next to the executable, then three folders up,
			// then a fixed absolute path; the first file that exists wins and the loop breaks.
			foreach (string path in paths)
			{
				if (File.Exists(path))
				{
            var src = new BitmapImage();
            src.BeginInit();
					src.UriSource = new Uri(path, UriKind.Absolute);
            // OnLoad makes EndInit read the whole file into memory, so the image does not keep the
            // file open afterwards.
            src.CacheOption = BitmapCacheOption.OnLoad;
					src.EndInit();
					ImgLogo.Source = src;
					break;
				}
			}
        }
        catch { }
    }

    // ── Clock ─────────────────────────────────────────────────────
    private void StartClock()
    {
        _clock.Interval = TimeSpan.FromSeconds(1);
        // Each second the text is rewritten as day.month.year followed by 24-hour
        // hours:minutes:seconds.
        _clock.Tick += (_, _) =>
            txtDateTime.Text = DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss");
        _clock.Start();
        // Stops the timer when the window closes, so ticks no longer try to update a closed
        // window.
        Closed += (_, _) => _clock.Stop();
    }

    // ── Navigate ──────────────────────────────────────────────────
    private void Navigate(Page page, string title)
    {
        // Every nav handler passes a freshly constructed page, so a page's state is not kept
        // between visits.
        MainContentFrame.Navigate(page);
        txtPageTitle.Text = title;
    }

    // ── Permissions ───────────────────────────────────────────────
    private void ApplyPermissions()
    {
        // The five business sections are gated by HasPermission with a section key.
        SetNav(ExpUrun,    GlobalSettings.HasPermission("Urun"));
        SetNav(ExpDepo,    GlobalSettings.HasPermission("Depo"));
        SetNav(ExpMusteri, GlobalSettings.HasPermission("Musteri"));
        SetNav(ExpUretim,  GlobalSettings.HasPermission("Uretim"));
        SetNav(ExpStok,    GlobalSettings.HasPermission("Stok"));
        // Personel and Ayarlar are not gated by page permission; they appear only when Role is
        // exactly "admin", and the comparison is case-sensitive.
        SetNav(ExpPersonel,GlobalSettings.Role == "admin");
        SetNav(ExpAyarlar, GlobalSettings.Role == "admin");
    }

    private static void SetNav(Expander? exp, bool visible)
    {
        // A null expander is skipped rather than throwing, so a missing nav element does not break
        // permission setup.
        if (exp is not null)
            exp.Visibility = visible
                ? System.Windows.Visibility.Visible
                : System.Windows.Visibility.Collapsed;
    }

    // ── Nav Click Handlers ────────────────────────────────────────
    private void NavDashboard_Click(object s, RoutedEventArgs e)
        => Navigate(new DashboardPage(), "Dashboard");

    // ── Ürün
    private void NavUrunEkle_Click(object s, RoutedEventArgs e)
        => Navigate(new AddProductPage(), "Ürün » Ürün Ekle");
    private void NavUrunDuzenle_Click(object s, RoutedEventArgs e)
        => Navigate(new EditProductPage(), "Ürün » Ürün Düzenle");

    // ── Depo
    private void NavDepoAyarlari_Click(object s, RoutedEventArgs e)
        => Navigate(new DepoAyarlariPage(), "Depo » Depo Ayarları");
    private void NavDepoYonetimi_Click(object s, RoutedEventArgs e)
        => Navigate(new DepoYonetimiPage(), "Depo » Depo Yönetimi");
    private void NavDepoRaporlari_Click(object s, RoutedEventArgs e)
        => Navigate(new DepoRaporlariPage(), "Depo » Depo Raporları");
    private void NavDepoKayitliRaporlar_Click(object s, RoutedEventArgs e)
        => Navigate(new DepoKayitliRaporlarPage(), "Depo » Kayıtlı Raporlar");

    // ── Müşteri
    private void NavMusteriListesi_Click(object s, RoutedEventArgs e)
        => Navigate(new MusteriListesiPage(), "Müşteri » Müşteri Listesi");
    private void NavSiparisOlustur_Click(object s, RoutedEventArgs e)
        => Navigate(new SiparisOlusturPage(), "Müşteri » Sipariş Oluştur");
    private void NavSiparisListesi_Click(object s, RoutedEventArgs e)
        => Navigate(new SiparisListesiPage(), "Müşteri » Sipariş Listesi");
    private void NavAnlikSiparisTakibi_Click(object s, RoutedEventArgs e)
        => Navigate(new AnlikSiparisTakibiPage(), "Müşteri » Anlık Sipariş Takibi");

    // ── Üretim
    private void NavEtiketYazdir_Click(object s, RoutedEventArgs e)
        => Navigate(new EtiketYazdirPage(), "Üretim » Etiket Yazdır");
    private void NavEtiketler_Click(object s, RoutedEventArgs e)
        => Navigate(new EtiketlerPage(), "Üretim » Etiketler");
    private void NavUretimdeOlanlar_Click(object s, RoutedEventArgs e)
        => Navigate(new UretimdeOlanlarPage(), "Üretim » Üretimde Olanlar");
    private void NavUretimRaporu_Click(object s, RoutedEventArgs e)
        => Navigate(new UretimRaporuPage(), "Üretim » Üretim Raporu");
    private void NavUretimKayitliRaporlar_Click(object s, RoutedEventArgs e)
        => Navigate(new UretimKayitliRaporlarPage(), "Üretim » Kayıtlı Raporlar");

    // ── QR
    private void NavQRListesi_Click(object s, RoutedEventArgs e)
        => Navigate(new QRListesiPage(), "QR » QR Listesi");

    // ── Stok
    private void NavStokDurumu_Click(object s, RoutedEventArgs e)
        => Navigate(new StokDurumuPage(), "Stok » Stok Durumu");
    private void NavStokDuzeltme_Click(object s, RoutedEventArgs e)
        => Navigate(new StokDuzeltmePage(), "Stok » Stok Düzeltme");
    private void NavStokRaporu_Click(object s, RoutedEventArgs e)
        => Navigate(new StokRaporuPage(), "Stok » Stok Raporu");
    private void NavStokKayitliRaporlar_Click(object s, RoutedEventArgs e)
        => Navigate(new StokKayitliRaporlarPage(), "Stok » Kayıtlı Raporlar");

    // ── Personel
    private void NavPersonelListesi_Click(object s, RoutedEventArgs e)
        => Navigate(new PersonelListesiPage(), "Personel » Personel Listesi");

    // ── Ayarlar
    private void NavFirmaBilgileri_Click(object s, RoutedEventArgs e)
        => Navigate(new FirmaBilgileriPage(), "Ayarlar » Firma Bilgileri");
    private void NavCihazAyarlari_Click(object s, RoutedEventArgs e)
        => Navigate(new CihazAyarlariPage(), "Ayarlar » Cihaz Ayarları");
    private void NavEtiketTasarimi_Click(object s, RoutedEventArgs e)
        => Navigate(new EtiketTasarimiPage(), "Ayarlar » Etiket Tasarımı");
    private void NavHataBildir_Click(object s, RoutedEventArgs e)
        => Navigate(new HataBildirPage(), "Ayarlar » Hata Bildir");

    // ── Velopack Otomatik Güncelleme ──────────────────────────────
    private async Task CheckForUpdatesAsync()
    {
        try
        {
            var info = await UpdateService.CheckForUpdateAsync();
            // A null result means there is nothing to install, and the update bar stays hidden.
            if (info == null) return;

            // Stored for BtnUpdateNow_Click, which returns early while this is still null.
            _pendingUpdate = info;
            string newVer = info.TargetFullRelease.Version.ToString();

            // UI'yı kullanıcının çalışmasını bozmadan güncelle
            Dispatcher.Invoke(() =>
            {
                UpdateBarText.Text       = $"🆕 Yeni sürüm hazır: v{newVer}  —  Şimdi güncelleyebilirsiniz.";
                BtnUpdateNow.Visibility  = Visibility.Visible;
                UpdateBar.Visibility     = Visibility.Visible;
            });

            // BtnUpdateNow click handler is in XAML and already checks _pendingUpdate
        }
        catch { /* Sessizce geç, offline ortamda çalışır */ }
    }

    // ── Title Bar ─────────────────────────────────────────────────

    private async void BtnUpdateNow_Click(object s, RoutedEventArgs e)
    {
        if (_pendingUpdate == null) return;

        // Both buttons are disabled while the download runs so the user cannot start a second
        // download or hide the bar partway through.
        BtnUpdateNow.IsEnabled   = false;
        BtnUpdateLater.IsEnabled = false;
        UpdateProgressBar.Visibility = Visibility.Visible;
        UpdateBarText.Text = "⬇ Güncelleme indiriliyor...";
        
        try
        {
            // Each progress value reported by the service is sent to the UI thread and written
            // straight into the progress bar.
            await UpdateService.DownloadAndApplyAsync(_pendingUpdate,
                progress => Dispatcher.Invoke(() => UpdateProgressBar.Value = progress));

            Dispatcher.Invoke(() =>
            {
                UpdateProgressBar.Visibility       = Visibility.Collapsed;
                UpdateBarText.Text = "✅ Güncelleme hazır! Uygulamayı yeniden başlatın.";
                BtnUpdateNow.Content               = "↺ Yeniden Başlat";
                BtnUpdateNow.IsEnabled             = true;
                BtnUpdateLater.IsEnabled           = true;
            });

            // İndirme bitti — buton artık uygulamayı yeniden başlatsın
            BtnUpdateNow.Click -= BtnUpdateNow_Click;
            // The null-forgiving operator holds here because the method returned at the top when
            // _pendingUpdate was null.
            BtnUpdateNow.Click += (_, _) =>
                UpdateService.RestartAndApply(_pendingUpdate!);
        }
        catch (Exception ex)
        {
            // On failure the buttons are re-enabled and the original handler stays attached, so
            // clicking again retries the download.
            Dispatcher.Invoke(() =>
            {
                UpdateBarText.Text       = $"⚠ İndirme hatası: {ex.Message}";
                BtnUpdateNow.IsEnabled   = true;
                BtnUpdateLater.IsEnabled = true;
            });
        }
    }

    /// <summary>
    /// This only hides the bar; _pendingUpdate is kept.
    /// </summary>
    private void BtnUpdateLater_Click(object s, RoutedEventArgs e)
        => UpdateBar.Visibility = Visibility.Collapsed;

    private void TitleBar_MouseLeftButtonDown(object s, MouseButtonEventArgs e)
    {
        // A double-click on the title bar toggles maximize. Any other left press starts a window
        // drag, which DragMove needs to begin while the left button is held.
        if (e.ClickCount == 2) ToggleMaximize();
        else DragMove();
    }

    private void BtnMinimize_Click(object s, RoutedEventArgs e)
        => WindowState = WindowState.Minimized;

    private void BtnMaxRestore_Click(object s, RoutedEventArgs e)
        => ToggleMaximize();

    private void ToggleMaximize()
    {
        // The button's glyph is switched along with the state so that it matches what the next
        // click will do.
        if (WindowState == WindowState.Maximized)
        {
            WindowState       = WindowState.Normal;
            BtnMaxRestore.Content = "\uE922";
        }
        else
        {
            WindowState       = WindowState.Maximized;
            BtnMaxRestore.Content = "\uE923";
        }
    }

    /// <summary>
    /// Shuts down the whole application, not just this window.
    /// </summary>
    private void BtnClose_Click(object s, RoutedEventArgs e)
        => Application.Current.Shutdown();

    // ── Logout ────────────────────────────────────────────────────
    private void BtnLogout_Click(object s, RoutedEventArgs e)
    {
        if (MessageBox.Show("Çıkış yapmak istediğinize emin misiniz?", "Çıkış",
            MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
        {
            // Resets every user field this window reads, so nothing from the old session carries
            // into the next login.
            GlobalSettings.CurrentUserId = 0;
            GlobalSettings.CurrentUserName = "";
            GlobalSettings.Role = "";
            GlobalSettings.PagePermissions = "";

            var loginWin = new LoginWindow();
            // The login window is shown before this one closes, so an application window stays
            // open throughout the switch.
            loginWin.Show();
            this.Close();
        }
    }
}

using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Depo_ve_Üretim_Takip.Models;
using Depo_ve_Üretim_Takip.Services;

namespace Depo_ve_Üretim_Takip.Views.Auth
{
    public partial class LoginWindow : Window
    {
        public LoginWindow()
        {
            InitializeComponent();
            TbCompany.Text = GlobalSettings.CurrentCompanyName;
            Loaded += (_, _) => TxtUsername.Focus();
        }

        private async void BtnLogin_Click(object sender, RoutedEventArgs e)
        {
            await LoginAsync();
        }

        private async void TxtPassword_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
                await LoginAsync();
        }

        private async Task LoginAsync()
        {
            if (!BtnLogin.IsEnabled) return; // önceki giriş isteği sürüyor
            string username = TxtUsername.Text.Trim();
            string password = TxtPassword.Password;

            if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password))
            {
                MessageBox.Show("Lütfen kullanıcı adı ve şifre giriniz.", "Uyarı", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            BtnLogin.IsEnabled = false;
            try
            {
                var result = await ApiService.ExecuteAsync<User>(new ApiRequest
                {
                    Action = "login",
                    CompanyId = GlobalSettings.CurrentCompanyId,
                    Data = new { username, password }
                });

                if (result?.Success == true && result.Data != null)
                {
                    GlobalSettings.CurrentUserId = result.Data.Id;
                    GlobalSettings.CurrentUserName = result.Data.FullName;
                    GlobalSettings.Role = result.Data.Role;
                    GlobalSettings.PagePermissions = result.Data.PagePermissions;

                    new MainWindow().Show();
                    Close();
                }
                else
                {
                    MessageBox.Show("Giriş başarısız: " + result?.Message, "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Bağlantı hatası: " + ex.Message, "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                BtnLogin.IsEnabled = true;
            }
        }

        private void TitleBar_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
                DragMove();
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.Shutdown();
        }
    }
}

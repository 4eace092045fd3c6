/*
 * Sends a bug report made of a title and a description to the API as a "create" request on the
 * "bugs" table, after checking that both fields are filled. The submit button is disabled while
 * the request is pending and re-enabled afterwards, whatever the result.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Depo_ve_Üretim_Takip.Services;

namespace Depo_ve_Üretim_Takip.Views.Ayarlar
{
    public partial class HataBildirPage : Page
    {
        public HataBildirPage()
        {
            InitializeComponent();
        }

        private async void BtnSubmit_Click(object sender, RoutedEventArgs e)
        {
            string title = TxtTitle.Text.Trim();
            string description = TxtDescription.Text.Trim();

            // The check runs after trimming, so fields holding only spaces count as empty and no
            // request is sent.
            if (string.IsNullOrEmpty(title) || string.IsNullOrEmpty(description))
            {
                MessageBox.Show("Lütfen başlık ve açıklama alanlarını doldurun.", "Uyarı", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            try
            {
                // Disabling the button before the await stops repeated clicks from sending the
                // same report twice.
                BtnSubmit.IsEnabled = false;

                var bugData = new
                {
                    title = title,
                    description = description
                };

                var res = await ApiService.ExecuteAsync<object>(new ApiRequest
                {
                    Action = "create",
                    Table = "bugs",
                    Data = bugData
                });

                if (res?.Success == true)
                {
                    MessageBox.Show("Hata bildiriminiz başarıyla iletildi. Teşekkür ederiz.", "Başarılı", MessageBoxButton.OK, MessageBoxImage.Information);
                    TxtTitle.Text = "";
                    // The fields are cleared only on success, so a failed send keeps the typed
                    // text for another try.
                    TxtDescription.Text = "";
                }
                else
                {
                    // Shows the server's message. If the response itself is null, the text after
                    // the colon is empty.
                    MessageBox.Show($"Bildirim gönderilemedi: {res?.Message}", "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Gönderim sırasında hata: {ex.Message}", "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                BtnSubmit.IsEnabled = true;
            }
        }
    }
}

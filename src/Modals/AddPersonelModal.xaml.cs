/*
 * Form for creating or editing a user with a role and two sets of permission tags, one for web
 * pages and one for the Android app. Each permission is a CheckBox whose string Tag is the tag,
 * and the panels are read from and written to JSON string arrays. The role drives the panels:
 * staff chooses freely, while any other role sees every box checked and disabled. Saving builds
 * one of three payload shapes, depending on create versus update and on whether a password was
 * typed, and sends it to the users table through ApiService.
 */
using Depo_ve_Üretim_Takip.Models;
using Depo_ve_Üretim_Takip.Services;
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;

namespace Depo_ve_Üretim_Takip.Modals
{
    public partial class AddPersonelModal : Window
    {
        /// <summary>
        /// Null means create mode, where a password is mandatory; otherwise edit mode targeting
        /// this user's Id.
        /// </summary>
        private User? _user;

        public AddPersonelModal(User? user = null)
        {
            InitializeComponent();
            _user = user;

            if (_user != null)
            {
                TxtModalTitle.Text = "Personel Düzenle";
                TxtFullName.Text = _user.FullName;
                TxtUsername.Text = _user.Username;

                // Matches the stored role against the item captions exactly; if none matches, the
                // combo keeps the selection it already had.
                foreach (ComboBoxItem item in CmbRole.Items)
                {
                    if (item.Content.ToString() == _user.Role)
                    {
                        item.IsSelected = true;
                        break;
                    }
                }

                // Saved tags are applied before UpdatePermissionPanels runs, so for a non-staff
                // role the loaded checks are overwritten with all boxes checked.
                LoadCheckBoxes(PnlPermissions, _user.PagePermissions);
                LoadCheckBoxes(PnlAndroidPermissions, _user.AndroidPermissions);
            }

            UpdatePermissionPanels();
        }

        /// <summary>
        /// Checks each tagged box whose tag is in the JSON array and unchecks the rest; an empty
        /// string or JSON that fails to deserialize leaves the panel as it was. For example
        /// ["Depo","Stok"] checks just those two boxes.
        /// </summary>
        private static void LoadCheckBoxes(Panel panel, string json)
        {
            if (string.IsNullOrEmpty(json)) return;
            try
            {
                var tags = JsonSerializer.Deserialize<List<string>>(json) ?? new List<string>();
                foreach (var child in panel.Children)
                {
                    if (child is CheckBox cb && cb.Tag is string tag)
                        cb.IsChecked = tags.Contains(tag);
                }
            }
            catch { }
        }

        private void CmbRole_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdatePermissionPanels();
        }

        private void UpdatePermissionPanels()
        {
            // The role combo can raise SelectionChanged while InitializeComponent is still
            // building the window, before these panels are assigned, so the method waits until
            // they exist.
            if (PnlPermissions == null || PnlAndroidPermissions == null) return;

            var role = (CmbRole.SelectedItem as ComboBoxItem)?.Content?.ToString() ?? "staff";
            bool isStaff = role == "staff";

            if (BrdPermissions != null)
                BrdPermissions.Opacity = isStaff ? 1.0 : 0.5;
            if (BrdAndroidPermissions != null)
                BrdAndroidPermissions.Opacity = isStaff ? 1.0 : 0.5;

            SetCheckBoxes(PnlPermissions, !isStaff);
            SetCheckBoxes(PnlAndroidPermissions, !isStaff);
        }

        /// <summary>
        /// When true, every box is checked and locked; when false, boxes are only re-enabled and
        /// keep their current checks, so switching from another role back to staff leaves all boxes
        /// ticked.
        /// </summary>
        private static void SetCheckBoxes(Panel panel, bool checkedAndDisabled)
        {
            if (panel == null) return;
            foreach (var child in panel.Children)
            {
                if (child is CheckBox cb)
                {
                    cb.IsEnabled = !checkedAndDisabled;
                    if (checkedAndDisabled)
                        cb.IsChecked = true;
                }
            }
        }

        private async void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            var fullName = TxtFullName.Text.Trim();
            var username = TxtUsername.Text.Trim();
            var password = TxtPassword.Password;

            if (string.IsNullOrEmpty(fullName) || string.IsNullOrEmpty(username))
            {
                MessageBox.Show("Lütfen ad soyad ve kullanıcı adı alanlarını doldurun.",
                    "Uyarı", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // On edit the password is optional, and leaving it blank keeps it out of the payload.
            if (_user == null && string.IsNullOrEmpty(password))
            {
                MessageBox.Show("Yeni personel için şifre belirlemek zorunludur.",
                    "Uyarı", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            var selectedRole = (CmbRole.SelectedItem as ComboBoxItem)?.Content?.ToString() ?? "staff";

            var webTags = CollectTags(PnlPermissions);
            var androidTags = CollectTags(PnlAndroidPermissions);

            // Adminlere otomatik yetki ata
            if (selectedRole == "admin")
            {
                // Admins ignore the checkboxes and get this fixed set; other non-staff roles send
                // whatever the panels hold, which UpdatePermissionPanels has checked in full.
                webTags = new List<string> { "Urun", "Depo", "Musteri", "Uretim", "Stok" };
                androidTags = new List<string> { "stok_ekle", "stok_duzelt", "depo_sayimi", "uretim_al", "iade_al", "sevkiyat", "qr_dogrula" };
            }

            var webPerms = JsonSerializer.Serialize(webTags);
            var androidPerms = JsonSerializer.Serialize(androidTags);

            // Disabled to block a second submit while the request runs; it is re-enabled on every
            // failure path and left off on success because the dialog closes.
            BtnSave.IsEnabled = false;

            try
            {
                var action = _user != null ? "update" : "create";

                object data;
                // Create always sends the password and sets is_password_policy to true.
                if (_user == null)
                {
                    data = new
                    {
                        company_id = Depo_ve_Üretim_Takip.GlobalSettings.CurrentCompanyId,
                        full_name = fullName,
                        username = username,
                        password_hash = password,
                        role = selectedRole,
                        page_permissions = webPerms,
                        android_permissions = androidPerms,
                        is_password_policy = true
                    };
                }
                else if (string.IsNullOrEmpty(password))
                {
                    // Edit with a blank password omits password_hash entirely rather than sending
                    // an empty value.
                    data = new
                    {
                        company_id = Depo_ve_Üretim_Takip.GlobalSettings.CurrentCompanyId,
                        full_name = fullName,
                        username = username,
                        role = selectedRole,
                        page_permissions = webPerms,
                        android_permissions = androidPerms
                    };
                }
                else
                {
                    data = new
                    {
                        company_id = Depo_ve_Üretim_Takip.GlobalSettings.CurrentCompanyId,
                        full_name = fullName,
                        username = username,
                        password_hash = password,
                        role = selectedRole,
                        page_permissions = webPerms,
                        android_permissions = androidPerms
                    };
                }

                var requestData = new ApiRequest
                {
                    Action = action,
                    Table = "users",
                    Id = _user?.Id,
                    Data = data
                };

                var result = await ApiService.ExecuteAsync<object>(requestData);

                if (result != null && result.Success)
                {
                    this.DialogResult = true;
                }
                else
                {
                    MessageBox.Show("Kayıt başarısız: " + result?.Message, "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
                    BtnSave.IsEnabled = true;
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the request are shown here instead of propagating, because an
                // async void handler has no caller to catch them.
                MessageBox.Show("Kayıt sırasında hata: " + ex.Message, "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
                BtnSave.IsEnabled = true;
            }
        }

        /// <summary>
        /// Returns the tags of checked boxes in panel order and skips boxes without a string Tag,
        /// so a panel with nothing checked yields an empty list, serialized as [].
        /// </summary>
        private static List<string> CollectTags(Panel panel)
        {
            var tags = new List<string>();
            foreach (var child in panel.Children)
            {
                if (child is CheckBox cb && cb.IsChecked == true && cb.Tag is string tag)
                    tags.Add(tag);
            }
            return tags;
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}

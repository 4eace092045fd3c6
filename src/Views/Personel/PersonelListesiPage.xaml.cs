/*
 * Lists the current company's staff users sorted by full name, filters them by search text, and
 * lets an operator add or edit users or flip a user's active state. The API result is read
 * straight into UserViewModel objects, whose derived texts follow IsActive, so the grid labels
 * change when a reload brings a new IsActive value. _allUsers holds the sorted full list, and
 * FilterData copies the matches into _users, the grid's source. Every successful change reloads
 * from the API and filters again with the current search.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Depo_ve_Üretim_Takip.Models;
using Depo_ve_Üretim_Takip.Modals;
using Depo_ve_Üretim_Takip.Services;

namespace Depo_ve_Üretim_Takip.Views.Personel
{
    /// <summary>
    /// Adds display texts computed from IsActive: true gives "Aktif" with the action "Pasif Yap",
    /// false gives "Pasif" with "Aktif Yap".
    /// </summary>
    public class UserViewModel : User
    {
        public string StatusText => IsActive ? "Aktif" : "Pasif";
        public string ActionText => IsActive ? "Pasif Yap" : "Aktif Yap";
    }

    public partial class PersonelListesiPage : Page
    {
        /// <summary>
        /// The grid's source; FilterData clears and refills it, and it is never replaced.
        /// </summary>
        private ObservableCollection<UserViewModel> _users = new ObservableCollection<UserViewModel>();
        private List<UserViewModel> _allUsers = new List<UserViewModel>();

        public PersonelListesiPage()
        {
            InitializeComponent();
            LoadDataAsync();
        }

        private async void LoadDataAsync()
        {
            try
            {
                var req = new ApiRequest { Action = "getAll", Table = "users", CompanyId = GlobalSettings.CurrentCompanyId };
                var res = await ApiService.ExecuteAsync<List<UserViewModel>>(req);
                
                if (res != null && res.Success && res.Data != null)
                {
                    // Sorting happens once here, so filtered results keep name order without
                    // sorting again.
                    _allUsers = res.Data.OrderBy(u => u.FullName).ToList();
                    FilterData();
                }
                else
                {
                    MessageBox.Show("Personel verileri yüklenemedi: " + res?.Message, "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Veriler yüklenirken hata oluştu: " + ex.Message, "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void FilterData()
        {
            // The search is trimmed and lowercased and compared with the lowercased full name and
            // username, e.g. "adm" matches the username "Admin01"; an empty search keeps every
            // user.
            var search = TxtSearch.Text.Trim().ToLower();
            // AsEnumerable keeps the filter lazy; the Where below runs only when the foreach walks
            // it.
            var filtered = _allUsers.AsEnumerable();

            if (!string.IsNullOrEmpty(search))
            {
                filtered = filtered.Where(u => u.FullName.ToLower().Contains(search) || 
                                              u.Username.ToLower().Contains(search));
            }

            _users.Clear();
            foreach (var item in filtered)
            {
                _users.Add(item);
            }

            DgPersonel.ItemsSource = _users;
        }

        private void TxtSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            FilterData();
        }

        private void BtnAddPersonel_Click(object sender, RoutedEventArgs e)
        {
            // Opens the modal with no user; the list reloads only if the dialog returns true.
            var modal = new AddPersonelModal(null);
            if (modal.ShowDialog() == true)
            {
                LoadDataAsync();
            }
        }

        private void BtnEdit_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button btn && btn.DataContext is UserViewModel user)
            {
                // The modal receives a new User copied field by field, including permissions and
                // PasswordHash, so it does not hold the grid's UserViewModel instance; changes
                // show in the grid only after the reload.
                var modal = new AddPersonelModal(new User
                {
                    Id = user.Id,
                    CompanyId = user.CompanyId,
                    FullName = user.FullName,
                    Username = user.Username,
                    Role = user.Role,
                    PagePermissions = user.PagePermissions,
                    AndroidPermissions = user.AndroidPermissions,
                    IsActive = user.IsActive,
                    PasswordHash = user.PasswordHash
                }); 
                if (modal.ShowDialog() == true)
                {
                    LoadDataAsync();
                }
            }
        }

        private async void BtnToggleStatus_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button btn && btn.DataContext is UserViewModel user)
            {
                var result = MessageBox.Show($"'{user.FullName}' kullanıcısının durumunu değiştirmek istediğinize emin misiniz?", "Onay", MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (result == MessageBoxResult.Yes)
                {
                    try
                    {
                        // The update sends just the negated IsActive and the company Id; for
                        // example, an active user is sent with isActive false, and after the
                        // reload the row shows "Pasif" and its button "Aktif Yap".
                        var req = new ApiRequest
                        {
                            Action = "update",
                            Table = "users",
                            Id = user.Id,
                            Data = new 
                            {
                                isActive = !user.IsActive,
                                companyId = GlobalSettings.CurrentCompanyId
                            }
                        };
                        var res = await ApiService.ExecuteAsync<object>(req);
                        if (res != null && res.Success)
                        {
                            MessageBox.Show("Personel durumu güncellendi.", "Başarılı", MessageBoxButton.OK, MessageBoxImage.Information);
                            // The whole list is fetched and filtered again instead of this row
                            // being changed locally.
                            LoadDataAsync();
                        }
                        else
                        {
                            MessageBox.Show("Güncellenemedi: " + res?.Message, "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("Hata oluştu: " + ex.Message, "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
        }
    }
}

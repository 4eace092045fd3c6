/*
 * Form for creating or editing a customer. Passing an existing Customer pre-fills the fields and
 * turns the save into an update of that record; passing null starts a blank create form. Saving
 * checks the company name, trims every field, adds the current company id, and sends one request
 * for the customers table through ApiService. Only a successful response sets DialogResult to
 * true, which closes the dialog.
 */
using Depo_ve_Üretim_Takip.Models;
using Depo_ve_Üretim_Takip.Services;
using System.Windows;
using System.Windows.Controls;

namespace Depo_ve_Üretim_Takip.Modals
{
    public partial class AddCustomerModal : Window
    {
        /// <summary>
        /// Null means create mode; non-null means edit mode, and its Id is the record the update
        /// targets.
        /// </summary>
        private Customer? _customer;

        public AddCustomerModal(Customer? customer = null)
        {
            InitializeComponent();
            _customer = customer;

            if (_customer != null)
            {
                TxtTitle.Text = "Müşteri Düzenle";
                TxtCompanyName.Text = _customer.CompanyName;
                TxtContactPerson.Text = _customer.ContactPerson;
                TxtPhone.Text = _customer.Phone;
                TxtEmail.Text = _customer.Email;
                TxtAddress.Text = _customer.Address;
            }
        }

        private async void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            // Only the company name is required; the other fields may be sent as empty strings
            // after trimming.
            if (string.IsNullOrWhiteSpace(TxtCompanyName.Text))
            {
                MessageBox.Show("Lütfen Firma Adı giriniz.", "Uyarı",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            var action = _customer == null ? "create" : "update";

            var data = new
            {
                company_name = TxtCompanyName.Text.Trim(),
                contact_person = TxtContactPerson.Text.Trim(),
                phone = TxtPhone.Text.Trim(),
                email = TxtEmail.Text.Trim(),
                address = TxtAddress.Text.Trim(),
                company_id = Depo_ve_Üretim_Takip.GlobalSettings.CurrentCompanyId
            };

            var requestData = new ApiRequest
            {
                Action = action,
                Table = "customers",
                Data = data
            };

            if (_customer != null)
            {
                // Only updates carry an Id; a create leaves it unset.
                requestData.Id = _customer.Id;
            }

            var result = await ApiService.ExecuteAsync<object>(requestData);

            if (result != null && result.Success)
            {
                MessageBox.Show("Müşteri başarıyla kaydedildi.", "Başarılı",
                    MessageBoxButton.OK, MessageBoxImage.Information);
                DialogResult = true;
            }
            else
            {
                // A null result still shows this message, with nothing after the colon, and the
                // dialog stays open for another attempt.
                MessageBox.Show($"Kaydetme başarısız: {result?.Message}", "Hata",
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}

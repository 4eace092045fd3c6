/*
 * Shows a customer's contact details and that customer's orders, split into open, completed and
 * cancelled grids. The constructor fills the contact fields synchronously, then starts an
 * unawaited fetch of the whole company's orders. Those orders are filtered to this customer's id,
 * sorted newest first and placed into the three collections by status. A button in a grid row
 * opens the item detail dialog for that row's order.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Depo_ve_Üretim_Takip.Models;
using Depo_ve_Üretim_Takip.Services;

namespace Depo_ve_Üretim_Takip.Modals
{
	public partial class MusteriDetayModal : Window
	{
		private Customer _customer;
		private ObservableCollection<Order> _acikSiparisler = new ObservableCollection<Order>();
		private ObservableCollection<Order> _tamamlananSiparisler = new ObservableCollection<Order>();
		private ObservableCollection<Order> _iptalSiparisler = new ObservableCollection<Order>();

		public MusteriDetayModal(Customer customer)
		{
			InitializeComponent();
			_customer = customer;
			LoadCustomerDetails();
			// Not awaited, so the grids fill only once the request completes.
			LoadOrdersAsync();
		}

		private void LoadCustomerDetails()
		{
			TxtCompanyName.Text = _customer.CompanyName;
			TxtContactPerson.Text = _customer.ContactPerson;
			TxtPhone.Text = _customer.Phone;
			TxtEmail.Text = _customer.Email;
		}

		private async void LoadOrdersAsync()
		{
			try
			{
				var response = await ApiService.ExecuteAsync<List<Order>>(new ApiRequest
				{
					Action = "getAll",
					Table = "orders",
					CompanyId = GlobalSettings.CurrentCompanyId
				});

				if (response != null && response.Success && response.Data != null)
				{
					// Sadece bu müşteriye ait ve son tarihe göre sıralanmış siparişleri filtrele
					var musteriSiparisleri = response.Data
						.Where(o => o.CustomerId == _customer.Id)
						.OrderByDescending(o => o.OrderDate)
						.ToList();

					// Clearing first keeps a repeated load from duplicating rows.
					_acikSiparisler.Clear();
					_tamamlananSiparisler.Clear();
					_iptalSiparisler.Clear();

					foreach (var item in musteriSiparisleri)
					{
						// Any status other than these two exact strings, including null, counts as
						// open.
						if (item.Status == "Tamamlandı")
							_tamamlananSiparisler.Add(item);
						else if (item.Status == "İptal")
							_iptalSiparisler.Add(item);
						else
							_acikSiparisler.Add(item);
					}

					DgAcikSiparisler.ItemsSource = _acikSiparisler;
					DgTamamlananSiparisler.ItemsSource = _tamamlananSiparisler;
					DgIptalSiparisler.ItemsSource = _iptalSiparisler;
				}
				else
				{
					MessageBox.Show("Siparişler yüklenemedi: " + response?.Message, "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show("Veriler yüklenirken hata oluştu: " + ex.Message, "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		private void BtnOrderDetail_Click(object sender, RoutedEventArgs e)
		{
			// The button's DataContext is the Order of its grid row; any other sender does
			// nothing.
			if (sender is Button btn && btn.DataContext is Order selectedOrder)
			{
				var modal = new SiparisDetayModal(selectedOrder);
				modal.Owner = this;
				modal.ShowDialog();
			}
		}

		private void BtnClose_Click(object sender, RoutedEventArgs e)
		{
			this.DialogResult = true;
		}
	}
}

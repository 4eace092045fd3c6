/*
 * Loads and lists the items of one order. The constructor sets the title from the order id and
 * starts an unawaited request to the shipment_operations action, whose Data carries the sub-action
 * and the order id. The returned list is copied into the collection bound to the grid.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Text.Json.Serialization;
using Depo_ve_Üretim_Takip.Models;
using Depo_ve_Üretim_Takip.Services;

namespace Depo_ve_Üretim_Takip.Modals
{
	/// <summary>
	/// Wraps the item list that arrives under the "data" key, so the items are reached as
	/// response.Data.Data.
	/// </summary>
	public class ShipmentDetailsResponse
	{
		[JsonPropertyName("data")]
		public List<OrderItem> Data { get; set; } = new List<OrderItem>();
	}

	public partial class SiparisDetayModal : Window
	{
		private Order _order;
		private ObservableCollection<OrderItem> _items = new ObservableCollection<OrderItem>();

		public SiparisDetayModal(Order order)
		{
			InitializeComponent();
			_order = order;
			TxtModalTitle.Text = $"Sipariş No: {_order.Id} - Kalemleri";
			LoadDataAsync();
		}

		private async void LoadDataAsync()
		{
			try
			{
				var request = new
				{
					action = "get_shipment_details",
					id = _order.Id
				};

				var response = await ApiService.ExecuteAsync<ShipmentDetailsResponse>(new ApiRequest
				{
					Action = "shipment_operations",
					Data = request
				});

				if (response != null && response.Success)
				{
					// A successful response without a list leaves the grid bound to an empty
					// collection.
					if (response.Data != null && response.Data.Data != null)
					{
						_items.Clear();
						foreach (var item in response.Data.Data)
						{
							_items.Add(item);
						}
					}
					DgOrderItems.ItemsSource = _items;
				}
				else
				{
					MessageBox.Show("Kalemler yüklenemedi: " + response?.Message, "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show("Veriler yüklenirken hata oluştu: " + ex.Message, "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		private void BtnClose_Click(object sender, RoutedEventArgs e)
		{
			this.DialogResult = true;
		}
	}
}

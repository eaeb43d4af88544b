/*
 * Lists every visible channel in every visible zone, marking the current zone and channel with a
 * checkmark. Tapping a row asks the client controller to switch to that channel and pops the page;
 * failures show an alert instead.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;

using Xamarin.Forms;

using TurboVUi;

using DrabeLio.Core.Client.Managers;

using TurboVUiAppController;

namespace TurboVUiForms
{
	/// <summary>
	/// When not selected, ImageSource is left unset, so the row shows no icon.
	/// </summary>
	internal class ChannelItemModel : ListViewItemModel
	{
		public ChannelItemModel(Zone zone, Channel channel, bool isSelected)
		{
			Zone = zone;
			Channel = channel;

			Title = Channel.name;

			if (isSelected)
			{
                ImageSource = "checkmark.png";
            }
		}
		public Zone Zone { get; private set; }
		public Channel Channel { get; private set; }
	}

	/// <summary>
	/// Channel listing page.
	/// Param 1: AppController pointer
	/// </summary>
	public class ChannelSelectionPage : UIContentPage
	{
		TurboVUiAppController.TurboVUIClient appController;

		public ChannelSelectionPage(TurboVUiAppController.TurboVUIClient appController)
		{
			Appearing += (sender, e) =>
			{
				App.CurrentPage = App.AppPage.ChannelPage;
			};

			Title = "Channels";

			// iOS gets 20 units of top padding; other platforms get none.
			if (Device.RuntimePlatform == Device.iOS)
			{
				Padding = new Thickness(10, 20, 10, 5);
			}
			else
			{
				Padding = new Thickness(10, 0, 10, 5);
			}

			this.appController = appController;

			// Zones come from the passed controller, while the current selection is read from the
			// shared Instance.
			ReadOnlyCollection<Zone> zones = appController.ClientController.Channels.Zones;
			List<ChannelItemModel> items = new List<ChannelItemModel>();

			ZoneChannel currentZc = TurboVUiAppController.TurboVUIClient.Instance.ClientController.Channels.CurrentZoneChannel;

			foreach (Zone z in zones)
			{
				if (z.visible)
				{
					foreach (var c in z.channels)
					{
						if (c.visible)
						{
							// Both ids must match, so a channel with the same id in another zone
							// is not checked.
							var isCurrentSelection = (currentZc.Zone.id == z.id && currentZc.Channel.id == c.id);
							var item = new ChannelItemModel( z, c, isCurrentSelection);			// check the one we're currently on
							items.Add(item);
						}
					}
				}
			}

			buildUI(items);

		}

		#region UIContentPage abstract implementations
		private void buildUI(List<ChannelItemModel> items)
		{
		
			// The items are copied into a new ObservableCollection.
			var listView = new BetterListView<ChannelItemModel>()
			{
				VerticalOptions = LayoutOptions.Fill,
				HorizontalOptions = LayoutOptions.Fill,
				ItemsSource = new System.Collections.ObjectModel.ObservableCollection<ChannelItemModel>(items),
				SeparatorColor = UIConstants.ListViewSeparatorColor,

				ItemTemplate = new DataTemplate(() =>
				{
					return new ViewCell()
					{
						View = new ListViewItemView()
					};
				}
				)
			};
			listView.ItemTapped += channelTapped;
			this.Content = listView;
		}
		#endregion UIContentPage UIKit implementations

		#region UIContentPage implementations
		public override void Dispose()
		{
		}

		#endregion UIContentPage implementations

		#region Event Handlers
		/// <summary>
		/// If SetChannel throws, PopAsync is skipped and the page stays open.
		/// </summary>
		private void channelTapped(object sender, ItemTappedEventArgs e)
		{
			try
			{
				ChannelItemModel item = e.Item as ChannelItemModel;

				appController.ClientController.Channels.SetChannel(item.Zone, item.Channel);
				PopAsync();
			}
			catch (Exception ex)
			{
                // Matched by exact message text; this case gets its own alert and is not reported
                // to crash tracking.
                if (ex.Message == "The gateway connection isn't logged in.")
				{
					Device.BeginInvokeOnMainThread(() =>
					{
						DisplayAlert("", "The gateway connection isn't logged in.", "OK");
					});
				}
				else
				{
					Device.BeginInvokeOnMainThread(() =>
					{
						DisplayAlert("", "Unable to set the channel due to an error.", "OK");
					});
					Crashes.TrackError(ex);
				}
			}
		}

		#endregion Event Handlers
	}
}

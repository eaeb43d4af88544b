/*
 * Builds a small Xamarin.Forms panel of three stacked, centred labels for a channel name, a
 * subscriber name and a reconnecting notice. Callers place RadioDisplayView in a page and drive it
 * through ChannelName, ReceivingFrom, ClearDisplay and IsReconnecting, which change only label
 * text, visibility and the panel background.
 */
using Xamarin.Forms;

using TurboVUi;

namespace TurboVUiForms
{
	public class RadioDisplayPanel
	{
		Label lblReconnecting, lblChannelName, lblSubscriber;

		public View RadioDisplayView { get; private set; }
		public User ClientUser { get; set; }

		/// <summary>
		/// The state lives in the labels themselves. Setting true swaps the channel and subscriber
		/// labels for the notice on a yellow background, and false restores them on the blue-grey
		/// background.
		/// </summary>
		public bool IsReconnecting {
			get { return lblReconnecting.IsVisible; }
			set {
				lblReconnecting.IsVisible = value;
				lblChannelName.IsVisible = !value;
				lblSubscriber.IsVisible = !value;

				if (lblReconnecting.IsVisible) {
					RadioDisplayView.BackgroundColor = Xamarin.Forms.Color.FromRgb (222, 201, 16);
				} else {
					RadioDisplayView.BackgroundColor = Xamarin.Forms.Color.FromRgb (188, 200, 217);
				}
			}
		}	

		public RadioDisplayPanel ()
		{
			lblReconnecting = new Label { 
				Text = "Reconnecting...",
				HorizontalOptions = Xamarin.Forms.LayoutOptions.CenterAndExpand,
				TextColor = Xamarin.Forms.Color.Black,
				Font = Xamarin.Forms.Font.SystemFontOfSize(NamedSize.Large),
				IsVisible = false
			};

			lblChannelName = new Label { 
				HorizontalOptions = Xamarin.Forms.LayoutOptions.CenterAndExpand,
				TextColor = Xamarin.Forms.Color.Black,
				Font = Xamarin.Forms.Font.SystemFontOfSize(NamedSize.Large),
			};

			lblSubscriber = new Label { 
				HorizontalOptions = Xamarin.Forms.LayoutOptions.CenterAndExpand,
				TextColor = Xamarin.Forms.Color.White,
				Font = Xamarin.Forms.Font.SystemFontOfSize(NamedSize.Large),
			};

			// The labels must already exist here, because LayoutRadioDisplay adds these same
			// instances, so later text changes appear in the view.
			RadioDisplayView = LayoutRadioDisplay();

			// This matches the colour IsReconnecting sets for false, so a new panel starts in the
			// not-reconnecting state.
			RadioDisplayView.BackgroundColor = Xamarin.Forms.Color.FromRgb (188, 200, 217);
		}

		View LayoutRadioDisplay ()
		{
			StackLayout grid = new StackLayout {
				Padding = 5, 
				Orientation = StackOrientation.Vertical, 
				HorizontalOptions = Xamarin.Forms.LayoutOptions.FillAndExpand,
				VerticalOptions = Xamarin.Forms.LayoutOptions.CenterAndExpand,
				HeightRequest = 60
			};

			grid.Children.Add (lblReconnecting);
			grid.Children.Add (lblChannelName);
			grid.Children.Add (lblSubscriber);

			return grid;
		}

		public string ChannelName
		{
			get { return lblChannelName.Text; }
			set { lblChannelName.Text = value; }
		}

		public void ClearDisplay()
		{
			lblSubscriber.Text = "";
		}

		public void TransmittingTo (string leftUser, bool leftIsGroup, string rightUser, bool rightIsGroup)
		{
			lblSubscriber.Text = "";
		}

		public void ReceivingFrom (string username)
		{
			lblSubscriber.Text = username;
		}

	}
}

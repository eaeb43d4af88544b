using System;
using System.Linq;
using System.Threading.Tasks;
using TurboVUiAppController;
using Xamarin.Forms;

namespace TurboVUiForms
{
    /// <summary>
    /// The text inbox: one row per user with the newest text, newest first, kept current as texts
    /// arrive. Showing it marks the texts as viewed.
    /// </summary>
    public class UserTextPreviewScreen : UIContentPage
    {
        private readonly TurboVUIClient client;
        private readonly BetterListView<SubscriberTmsItemModel> list;

        public UserTextPreviewScreen(TurboVUIClient client)
        {
            this.client = client;
            Title = "Messages";
            list = new BetterListView<SubscriberTmsItemModel>
            {
                SeparatorColor = UIConstants.ListViewSeparatorColor,
                ItemTemplate = new DataTemplate(typeof(SubscriberTmsItemView))
            };
            Content = list;
            Appearing += page_Appearing;
            Disappearing += (sender, e) => client.ClientTextHistory.OnAddText -= textAdded;
        }

        private void page_Appearing(object sender, EventArgs e)
        {
            MessagingCenter.Send<object>(this, AppConstants.XMC_TextViewed);
            client.ClientTextHistory.OnAddText -= textAdded;
            client.ClientTextHistory.OnAddText += textAdded;
            Task.Run(() =>
            {
                var newest = client.ClientTextHistory.GetMostRecentFromEachUser().ToList();
                Device.BeginInvokeOnMainThread(() => newest.ForEach(Show));
            });
        }

        private void textAdded(TextMessage message)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                Show(message);
                MessagingCenter.Send<object>(this, AppConstants.XMC_TextViewed);
            });
        }

        /// <summary>
        /// Puts the message in its user's row, unless that row holds a newer one, and keeps the
        /// rows newest first.
        /// </summary>
        private void Show(TextMessage message)
        {
            var rows = list.ItemsSource;
            SubscriberTmsItemModel row = rows.FirstOrDefault(r => r.User.IsEqualTo(message.User));
            if (row != null && row.TimeReceived > message.TextEvent.timestamp) return;
            if (row == null) row = new SubscriberTmsItemModel(message.User);
            else rows.Remove(row);
            row.Message = message;
            int index = 0;
            while (index < rows.Count && rows[index].TimeReceived >= row.TimeReceived) index++;
            rows.Insert(index, row);
        }
    }
}

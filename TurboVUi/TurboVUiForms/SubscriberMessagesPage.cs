/*
 * Models one row of a subscriber message list and supplies its cell. Assigning Message checks that
 * the message belongs to the row's user, then fills the inherited Detail and Time from it.
 * SubscriberTmsItemView shows rows with a ListViewItemView.
 */
using System;
using Xamarin.Forms;

using TurboVUiAppController;
using System.Runtime.CompilerServices;
using System.Linq.Expressions;
using Xamarin.Forms.Xaml;

namespace TurboVUiForms
{
    public partial class SubscriberTmsItemModel : SubscriberItemModel
    {
        TextMessage msg;

        public SubscriberTmsItemModel(TurboVUi.User user) : base(user, null)
        {
        }

        public DateTime TimeReceived
        {
            // With no message the time is DateTime.MinValue, so such rows sort before any real
            // message.
            get { return (msg != null) ? msg.TextEvent.timestamp : DateTime.MinValue; }
        }

        public TextMessage Message
        {
            get
            {
                return msg;
            }
            set
            {
                // A message for another user throws before anything is stored, so msg, Detail and
                // Time keep their old values.
                if (!User.IsEqualTo(value.User))
                {
                    throw new Exception("Message does not belong to this user: " + User.ToDisplayString());
                }
                
                msg = value;
                Detail = GetMessagePreviewString();
                Time = GetMessageDateTime();
            }
        }

        string GetMessagePreviewString()
        {
            if (Message == null)
            {
                return "";
            }

            // When the sender's display string matches the row's user, the bare text is shown.
            // Otherwise the sender is prefixed, so sender "A" with text "hi" gives "A : hi".
            if (User.ToDisplayString() == Message.TextEvent.user.ToDisplayString())
            {
                return Message.TextEvent.text;
            }
            else
            {
                return Message.TextEvent.user.ToDisplayString() + " : " + Message.TextEvent.text;
            }
        }
    }

    public class SubscriberTmsItemView : ViewCell
    {

        public SubscriberTmsItemView()
        {
            ListViewItemView listViewItemView = new ListViewItemView();
            View = listViewItemView;
        }
    }
}

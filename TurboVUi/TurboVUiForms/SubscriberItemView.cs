/*
 * List cell whose content is a new ListViewItemView per cell.
 */
using Xamarin.Forms;

namespace TurboVUiForms
{
    public class SubscriberItemView : ViewCell
    {
        public SubscriberItemView()
        {
            ListViewItemView View = new ListViewItemView();
            this.View = View;
        }
    }
}

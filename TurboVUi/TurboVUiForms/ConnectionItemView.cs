/*
 * List cell whose content is a new ListViewItemView.
 */
using Xamarin.Forms;

namespace TurboVUiForms
{
	public class ConnectionItemView : ViewCell
	{
		public ConnectionItemView()
		{
			ListViewItemView view = new ListViewItemView();
			View = view;
		}
	}
}

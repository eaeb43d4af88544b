using System.Collections.ObjectModel;
using System.Threading.Tasks;
using TurboVUiForms;
using Xamarin.Forms;

namespace ValneTia.XamarinFormsUI
{
    /// <summary>
    /// A ListView of T: its items start as an empty collection, the selection is typed, and a
    /// selected ISelectableListViewItem is told so. With AllowSelecting off a tap leaves no selection.
    /// </summary>
    public class BetterListView<T> : ListView where T : class
    {
        private T selected;

        public BetterListView()
        {
            ItemsSource = new ObservableCollection<T>();
            ItemSelected += (sender, e) =>
            {
                if (!AllowSelecting)
                {
                    if (e.SelectedItem != null) base.SelectedItem = null;
                    return;
                }
                if (selected is ISelectableListViewItem old) old.IsSelected = false;
                selected = e.SelectedItem as T;
                if (selected is ISelectableListViewItem now) now.IsSelected = true;
            };
        }

        public bool AllowSelecting { get; set; } = true;

        public new ObservableCollection<T> ItemsSource
        {
            get { return (ObservableCollection<T>)base.ItemsSource; }
            set { base.ItemsSource = value; }
        }

        public new T SelectedItem
        {
            get { return base.SelectedItem as T; }
        }

        public Task ScrollToAsync(object item, ScrollToPosition position, bool animated)
        {
            if (item != null) ScrollTo(item, position, animated);
            return Task.CompletedTask;
        }
    }
}

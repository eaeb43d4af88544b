/*
 * A tabbed test page holding three content pages titled A, B and C, with an icon on tab A only. A
 * private observable collection of ListViewItemModel rows is refilled with sample rows by AddItems
 * and rebuilt in place by ReAdd.
 */
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;

namespace TurboVUiForms {
    public class TestFormA : TabbedPage {
        /// <summary>
        /// Each Clear and Add raises a collection-changed event, so observers see every step of
        /// AddItems and ReAdd.
        /// </summary>
        ObservableCollection<ListViewItemModel> items = new ObservableCollection<ListViewItemModel>();
        public TestFormA() {
            Title = "Test";
            var layout = new StackLayout { Orientation = StackOrientation.Vertical };
            layout.VerticalOptions = LayoutOptions.FillAndExpand;
            layout.HorizontalOptions = LayoutOptions.FillAndExpand;
            var topEntry = new Entry();
            // Start keeps the top entry at the top, while EndAndExpand on the bottom entry takes
            // the leftover space, pushing the two entries to opposite edges.
            topEntry.VerticalOptions = LayoutOptions.Start;
            topEntry.BackgroundColor = Color.White;
            var bottomEntry = new Entry();
            bottomEntry.VerticalOptions = LayoutOptions.EndAndExpand;
            bottomEntry.BackgroundColor = Color.White;
            layout.Children.Add(topEntry);
            layout.Children.Add(bottomEntry);
            // The string is converted implicitly to FileImageSource, so info2.png is loaded as a
            // file image.
            this.Children.Add(new ContentPage { Title = "A" ,Icon= (FileImageSource)"info2.png" });
            this.Children.Add(new ContentPage { Title = "B" });
            this.Children.Add(new ContentPage { Title = "C" });
        }
        /// <summary>
        /// Clears first so repeated calls do not duplicate rows, then adds two identical blocks of
        /// nine: "Title" only, "Details" only and both, first with an empty or "loading.png" third
        /// argument in Icon mode, then with an empty one in ActivityIndicator mode.
        /// </summary>
        void AddItems() {
            items.Clear();
            items.Add(new ListViewItemModel("Title", "", "",ImageLabelIconMode.Icon));
            items.Add(new ListViewItemModel("", "Details", "", ImageLabelIconMode.Icon));
            items.Add(new ListViewItemModel("Title", "Details", "", ImageLabelIconMode.Icon));
            items.Add(new ListViewItemModel("Title", "", "loading.png", ImageLabelIconMode.Icon));
            items.Add(new ListViewItemModel("", "Details", "loading.png", ImageLabelIconMode.Icon));
            items.Add(new ListViewItemModel("Title", "Details", "loading.png", ImageLabelIconMode.Icon));
            items.Add(new ListViewItemModel("Title", "","",ImageLabelIconMode.ActivityIndicator));
            items.Add(new ListViewItemModel("", "Details", "", ImageLabelIconMode.ActivityIndicator));
            items.Add(new ListViewItemModel("Title", "Details", "", ImageLabelIconMode.ActivityIndicator));
            items.Add(new ListViewItemModel("Title", "", "", ImageLabelIconMode.Icon));
            items.Add(new ListViewItemModel("", "Details", "", ImageLabelIconMode.Icon));
            items.Add(new ListViewItemModel("Title", "Details", "", ImageLabelIconMode.Icon));
            items.Add(new ListViewItemModel("Title", "", "loading.png", ImageLabelIconMode.Icon));
            items.Add(new ListViewItemModel("", "Details", "loading.png", ImageLabelIconMode.Icon));
            items.Add(new ListViewItemModel("Title", "Details", "loading.png", ImageLabelIconMode.Icon));
            items.Add(new ListViewItemModel("Title", "", "", ImageLabelIconMode.ActivityIndicator));
            items.Add(new ListViewItemModel("", "Details", "", ImageLabelIconMode.ActivityIndicator));
            items.Add(new ListViewItemModel("Title", "Details", "", ImageLabelIconMode.ActivityIndicator));


        }
        /// <summary>
        /// Copies the items to an array before Clear, which would otherwise lose them. It then
        /// re-adds the same instances in their original order, so observers get a reset followed by
        /// one add per item; for example, 18 rows give 18 adds.
        /// </summary>
        void ReAdd() {
            var al = items.ToArray();
            items.Clear();
            foreach (var ob in al) {
                items.Add(ob);
            }
        }
    }
}

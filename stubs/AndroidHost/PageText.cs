// Part of the Android system stand-in (see Program.cs): the screen, as text.
using System.Collections;
using System.Linq;
using System.Text;
using DrabeLio.Core;
using TurboVUiForms;
using ValneTia.XamarinFormsUI;
using Xamarin.Forms;

namespace TurboVUiAndroidHost
{
    /// <summary>
    /// A page as text: its type and title, then its labels, buttons, entries and list rows.
    /// </summary>
    public static class PageText
    {
        public static string Describe(Page page)
        {
            var text = new StringBuilder("Page shown: " + page.GetType().Name + (string.IsNullOrEmpty(page.Title) ? "" : " \"" + page.Title + "\""));
            if (page is ContentPage content) Append(text, content.Content, "  ");
            if (page is TabbedPage tabs && tabs.CurrentPage is ContentPage tab)
            {
                text.Append("\n  tab: " + tab.Title);
                Append(text, tab.Content, "    ");
            }
            return text.ToString();
        }

        private static void Append(StringBuilder text, Element element, string indent)
        {
            if (element is VisualElement visual && !visual.IsVisible) return;
            switch (element)
            {
                case Label label when !string.IsNullOrEmpty(label.Text):
                    text.Append("\n" + indent + "label: " + label.Text);
                    return;
                case ImageButton icon when icon.Source is FileImageSource file:
                    text.Append("\n" + indent + "icon: " + file.File);
                    return;
                case Button button when !string.IsNullOrEmpty(button.Text):
                    text.Append("\n" + indent + "button: " + button.Text);
                    return;
                case Switch toggle:
                    text.Append("\n" + indent + "switch: " + (toggle.IsToggled ? "on" : "off"));
                    return;
                case Slider slider:
                    text.Append("\n" + indent + "slider: " + slider.Value);
                    return;
                case Entry entry:
                    text.Append("\n" + indent + "entry: " + (entry.Text ?? "") + (string.IsNullOrEmpty(entry.Placeholder) ? "" : " (" + entry.Placeholder + ")"));
                    return;
                case CTIGoogleMapView map:
                    text.Append("\n" + indent + "map" + (map.CenterOnInitialPoint ? " centred on " + map.CurLat + ", " + map.CurLong : ""));
                    foreach (Route route in map.Routes.Where(r => r.Visible).ToArray())
                        text.Append("\n" + indent + "route: " + route.Name + " at " + route.CurrentPoint.LatLong.Latitude + ", " + route.CurrentPoint.LatLong.Longitude + " (" + route.Status + ")");
                    return;
                case ListView list:
                    foreach (object item in (list.ItemsSource as IEnumerable ?? new object[0]))
                        text.Append("\n" + indent + "row: " + Row(item));
                    return;
            }
            if (element is IElementController controller)
                foreach (Element child in controller.LogicalChildren)
                    Append(text, child, indent);
        }

        private static string Row(object item)
        {
            if (item is ListViewItemModel row)
                return string.Join(" | ", new[] { row.Title, row.Detail, row.Time, string.IsNullOrEmpty(row.ImageSource) ? null : "icon: " + row.ImageSource }.Where(s => !string.IsNullOrEmpty(s)));
            return item?.ToString();
        }
    }
}

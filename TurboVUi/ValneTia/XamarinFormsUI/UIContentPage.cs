using System.Threading.Tasks;
using Xamarin.Forms;

namespace ValneTia.XamarinFormsUI
{
    /// <summary>
    /// A page that pushes and pops through its navigation and is told when the app returns to the
    /// foreground.
    /// </summary>
    public class UIContentPage : ContentPage
    {
        public Task PushAsync(Page page)
        {
            return Navigation.PushAsync(page);
        }

        public Task PopAsync()
        {
            return Navigation.PopAsync();
        }

        public virtual void Dispose() { }

        public virtual void OnAppForeground() { }
    }

    public class UITabbedPage : TabbedPage
    {
        public virtual void Dispose() { }
    }
}

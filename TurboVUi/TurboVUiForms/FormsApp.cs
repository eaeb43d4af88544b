/*
 * Xamarin.Forms application that sets the shared current page to the connection page, then builds
 * MainPage through App.CreatePage; the lifecycle overrides only call their base versions.
 */
using Xamarin.Forms;

namespace TurboVUiForms
{
    public class FormsApp : Application
    {
		public FormsApp()
        {	
            App.CurrentPage = App.AppPage.ConnectionPage;
            MainPage = App.CreatePage();
        }

        protected override void OnStart ()
        {
            base.OnStart();
		}

        protected override void OnSleep ()
        {
            base.OnSleep ();
        }

        protected override void OnResume ()
        {
            base.OnResume ();
        }
    }
}

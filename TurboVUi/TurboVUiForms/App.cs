using TurboVUiAppController;
using Xamarin.Forms;

namespace TurboVUiForms
{
    /// <summary>
    /// The page the app shows (read by the Android side when the app goes to the background) and
    /// the first page of the app.
    /// </summary>
    public static class App
    {
        public enum AppPage
        {
            MainPage,
            ConnectionPage,
            EditGatewaysPage,
            AppInfoFromConnection,
            AppInfoFromLive,
            LivePage,
            ChannelPage,
            MappingPage,
            EditBluetoothPage,
            CallSign,
            Preferences,
            Mapping = MappingPage
        }

        private static bool isClientHooked;

        public static AppPage CurrentPage { get; set; }
        public static string ConnectedGatewayAlias { get; set; }

        /// <summary>
        /// The connection page in the navigation every page pushes through. The shown page hears of
        /// the app's return to the foreground, and a received text is announced to the pages.
        /// </summary>
        public static Page CreatePage()
        {
            TurboVUIClient client = TurboVUIClient.Instance;
            if (!isClientHooked)
            {
                isClientHooked = true;
                client.DeviceNativeCall.OnAppForeground += () => Device.BeginInvokeOnMainThread(() =>
                    ((Application.Current?.MainPage as NavigationPage)?.CurrentPage as UIContentPage)?.OnAppForeground());
                client.ClientController.Texts.TextMessageReceived += msg => MessagingCenter.Send<object>(client, AppConstants.XMC_TextReceived);
            }
            return new NavigationPage(new ConnectionPage(client));
        }
    }

    public static class AppConstants
    {
        /// <summary>
        /// The oldest gateway version the app works with.
        /// </summary>
        public const string AppVersion = "8.0";
        public const string XMC_TextViewed = "TextViewed";
        public const string XMC_TextReceived = "TextReceived";
    }
}

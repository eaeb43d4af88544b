/*
 * Builds an information page with app, gateway-compatibility and device details, a web link, a
 * contact action, and the device's current IP address and subnet mask. The constructor calls
 * buildUI once to create the whole view tree, including the labels kept in fields, and then
 * subscribes to Appearing. Each time the page appears, a one-shot timer reads the network values
 * from the native bridge into the ip and subnet fields, and setIP copies them into the labels on
 * the main thread. CreateHeading and AddInfo append rows to whatever StackLayout they are given,
 * so the order of calls in buildUI fixes the on-screen order.
 */
using System;
using System.Threading.Tasks;
using TurboVUiAppController;
using Xamarin.Forms;

namespace TurboVUiForms
{
    public class AboutPage : UIContentPage
    {
        /// <summary>
        /// Native bridge used for network values, version strings, diagnostics, opening links and
        /// opening the mail client.
        /// </summary>
        private TurboVUIClient client;

        /// <summary>
        /// Created in buildUI and rewritten by setIP, so it must exist before the first Appearing
        /// timer fires.
        /// </summary>
        private Label lblIPAddress;
        private Label lblSubnet;
        /// <summary>
        /// Kept as a field so the tap handler can change its text while the mail client is prepared
        /// and restore it afterwards.
        /// </summary>
        private Label lblContactUs;
        /// <summary>
        /// Written by the timer callback and read by setIP; empty until the first read after the
        /// page appears.
        /// </summary>
        private string ip = "";
        private string subnet = "";

        public AboutPage(TurboVUIClient appController)
        {
            Title = "About";
            Icon = "info.png";
            client = appController;

            // Must run before the Appearing handler can fire, because setIP uses the labels that
            // buildUI creates.
            buildUI();

            this.Appearing += (sender, e) =>
            {
                // Fires one second after each appearance; returning false below stops the timer
                // after a single tick, so each appearance gives exactly one refresh.
                Device.StartTimer(new TimeSpan(0, 0, 1), () =>
                {
                    ip = client.DeviceNativeCall.GetIPAddress();
                    subnet = client.DeviceNativeCall.GetSubnetMask();

                    // A null or empty result from the native bridge is shown as "Unavailable",
                    // e.g. with no network the label reads "IP Address: Unavailable".
                    ip = string.IsNullOrEmpty(ip) ? "Unavailable" : ip;
                    subnet = string.IsNullOrEmpty(subnet) ? "Unavailable" : subnet;

                    // Label text is changed only through the main thread.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        setIP();
                    });

                    return false;
                });
            };
        }

        /// <summary>
        /// Prefixes the cached values with their captions; it is called only after the timer has
        /// filled ip and subnet.
        /// </summary>
        private void setIP()
        {
            lblIPAddress.Text = "IP Address: " + ip;
            lblSubnet.Text = "Subnet Mask: " + subnet;
        }

        /// <summary>
        /// Stacks all sections vertically inside a ScrollView so long content can scroll, then
        /// makes that the page Content.
        /// </summary>
        private void buildUI()
        {
            var versionStack = new StackLayout
            {
                Padding = new Thickness(10, 10),
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            // Both names refer to the same StackLayout, which every section below is appended to.
            var baseStackLayout = versionStack;

            // Platform and idiom, e.g. "iOS Phone", later joined with the native device version.
            string devInfo = Device.RuntimePlatform + " " + Device.Idiom.ToString();
            var targetGestureRecognizer = new TapGestureRecognizer();
            targetGestureRecognizer.Tapped += (s, e) =>
            {
                client.DeviceNativeCall.OpenURL(@"http://www.vendor.example");
            };

            var emailGestureRecognizer = new TapGestureRecognizer();
            emailGestureRecognizer.Tapped += (s, e) =>
            {
                if (lblContactUs != null)
                {
                    lblContactUs.Text = "Please Wait...";
                }

                // Collecting logs, network diagnostics and the PTT command history may be slow, so
                // the mail is composed on a worker thread instead of blocking the tap. The
                // continuation runs whether the task completes or faults, and it restores "Contact
                // Us" on the main thread.
                Task.Run(() =>
                {
                    // The body starts with blank lines and a separator so the user can type above
                    // it, followed by one key=value line per configuration item.
                    client.DeviceNativeCall.OpenMailClient("Contact Vendor : mobile app",
                                                          "\n\n--------------------------------------------------------\n" +
                                                          "Configuration information:\n" +
                                                          "App Version=" + client.DeviceNativeCall.ApplicationVersion + "\n" +
                                                          "Gateway Version=" + AppConstants.AppVersion + "\n" +
                                                          "Device Version=" + client.DeviceNativeCall.DeviceVersion + "\n" +
                                                          "Audio Effects=" + client.DeviceNativeCall.GetAudioEffects() + "\n" +
                                                          "Logs=" + client.DeviceNativeCall.GetLogs() + "\n" +
                                                          "Network Diagnostics=" + client.DeviceNativeCall.getNetworkDiagnostics() + "\n" +
                                                          "PTT Command Debug History=" + TurboVUIClient.Instance.BluetoothManager.PttProcessorCommandDebugHistory,
                                                            "sales@vendor.example");
                }).ContinueWith(t => Device.BeginInvokeOnMainThread(() => lblContactUs.Text = "Contact Us"));
            };

            var productsStackLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Orientation = StackOrientation.Vertical,
                Spacing = 5,
                Padding = new Thickness(5)
            };

            var productLabel = new Label
            {
                Text = "Vendor Co. creates products to improve communications for 2-way radio systems.",
                TextColor = Color.FromRgb(0.25, 0.25, 0.25),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
            };

            // The integer overload of Color.FromRgb takes components from 0 to 255, unlike the 0
            // to 1 doubles used for the grey labels.
            var linkLabel = new Label
            {
                Text = "www.vendor.example",
                TextColor = Color.FromRgb(26, 13, 171),
                HorizontalOptions = LayoutOptions.Center,
                GestureRecognizers = { targetGestureRecognizer }
            };

            lblContactUs = new Label
            {
                Text = "Contact Us",
                TextColor = Color.FromRgb(26, 13, 171),
                HorizontalOptions = LayoutOptions.Center,
                GestureRecognizers = { emailGestureRecognizer }
            };

            StackLayout productLabelLayout = new StackLayout
            {
                Padding = new Thickness(5, 0, 5, 0),
                Children = { productLabel }
            };

            productsStackLayout.Children.Add(productLabelLayout);
            productsStackLayout.Children.Add(linkLabel);
            productsStackLayout.Children.Add(lblContactUs);

            // The call order here is the screen order: vendor heading and products, app heading
            // with three info rows, then the connection block.
            CreateHeading("About Vendor", baseStackLayout);
            baseStackLayout.Children.Add(productsStackLayout);
            CreateHeading("About Talk", baseStackLayout);
            // A null application version is replaced by an empty string.
            AddInfo(baseStackLayout, "App Version", client.DeviceNativeCall.ApplicationVersion ?? "");
            AddInfo(baseStackLayout, "Compatible with Gateway version", AppConstants.AppVersion + " or higher");
            AddInfo(baseStackLayout, "Device Information", devInfo + ", " + client.DeviceNativeCall.DeviceVersion);

            var ipLabel = new Label
            {
                Text = "Connection Information",
                TextColor = Color.FromRgb(0.25, 0.25, 0.25)
            };

            // These start as bare captions with no value; setIP overwrites them after the page
            // appears.
            lblIPAddress = new Label { Text = "IP Address: ", TextColor = Color.FromRgb(0.5, 0.5, 0.5) };
            lblSubnet = new Label { Text = "Subnet Mask: ", TextColor = Color.FromRgb(0.5, 0.5, 0.5) };

            StackLayout connLabelLayout = new StackLayout
            {
                Padding = new Thickness(10, 0, 10, 0),
                Children = { ipLabel }
            };

            // Uses the same 25-unit indent as the AddInfo rows, but laid out vertically so the IP
            // and subnet lines stack.
            StackLayout subtextLayout = new StackLayout
            {
                Padding = new Thickness(25, 0, 0, 0),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Orientation = StackOrientation.Vertical
            };

            subtextLayout.Children.Add(lblIPAddress);
            subtextLayout.Children.Add(lblSubnet);

            baseStackLayout.Children.Add(connLabelLayout);
            baseStackLayout.Children.Add(subtextLayout);


            ScrollView bs = new ScrollView()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Content = baseStackLayout
            };

            Content = bs;
        }

        /// <summary>
        /// Appends a bold caption, padded 10 units from the left, and below it a 2-unit grey
        /// BoxView that serves as a divider.
        /// </summary>
        private void CreateHeading(string header, StackLayout layout)
        {
            var headerLabel = new Label
            {
                Text = header,
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.Black,
            };

            var headerLabelLayout = new StackLayout
            {
                Padding = new Thickness(10, 0, 0, 0),
                Children = { headerLabel }
            };

            // MinimumHeightRequest matches HeightRequest so the rule is not requested smaller than
            // 2 units.
            var line = new BoxView()
            {
                HeightRequest = 2,
                MinimumHeightRequest = 2,
                BackgroundColor = Color.FromRgb(0.5, 0.5, 0.5)
            };

            layout.Children.Add(headerLabelLayout);
            layout.Children.Add(line);
        }

        /// <summary>
        /// Appends two rows to the layout: the caption with 10-unit side padding, then the value
        /// indented 25 units beneath it, giving a label/value pair in the page's shared style.
        /// </summary>
        private void AddInfo(StackLayout layout, string headerText, string subtext)
        {
            var label = new Label
            {
                Text = headerText,
                TextColor = Color.FromRgb(0.25, 0.25, 0.25)
            };

            var subtextLabel = new Label
            {
                Text = subtext,
                TextColor = Color.FromRgb(0.5, 0.5, 0.5)
            };

            StackLayout labelLayout = new StackLayout
            {
                Padding = new Thickness(10, 0, 10, 0),
                Children = { label }
            };

            StackLayout subtextLayout = new StackLayout
            {
                Padding = new Thickness(25, 0, 0, 0),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Orientation = StackOrientation.Horizontal
            };

            subtextLayout.Children.Add(subtextLabel);

            layout.Children.Add(labelLayout);
            layout.Children.Add(subtextLayout);
        }
    }
}

// Stand-in for the Android half of Xamarin.Forms 5.0.0.2662 (Xamarin.Forms.Platform.Android.dll).
// Signatures follow that assembly; behaviour is the least the project's code and the host example need.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;
using AContext = global::Android.Content.Context;
using ABundle = global::Android.OS.Bundle;
using AView = global::Android.Views.View;
using AColor = global::Android.Graphics.Color;

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target) { }
    }

    public static class Forms
    {
        public static bool IsInitialized { get; private set; }
        [Obsolete("Context is obsolete as of version 2.5")] public static AContext Context { get; private set; }
        public static void Init(AContext activity, ABundle bundle)
        {
            Context = activity;
            if (IsInitialized) return;
            Device.PlatformServices = new StandInPlatformServices();
            // Idiom is fixed to Phone and the screen to 1080 by 1920 pixels at scale 3 through
            // StandInDeviceInfo, where Forms reads them from the device's display.
            Device.Info = new StandInDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            Ticker.SetDefault(new StandInTicker());
            DependencyService.RegisterSingleton<ISystemResourcesProvider>(new StandInSystemResources());
            DependencyService.RegisterSingleton<IDeserializer>(new StandInProperties());
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
            // Page alerts and action sheets are shown as console lines; the one shown last waits for
            // the user's choice (AndroidHost.PendingChoice).
            MessagingCenter.Subscribe<Page, AlertArguments>(typeof(Forms), Page.AlertSignalName, (page, a) =>
            {
                AndroidHost.Current.PendingChoice = a;
                AndroidHost.Current.Print("Alert: " + a.Title + " - " + a.Message + string.Concat(new[] { a.Accept, a.Cancel }.Where(b => b != null).Select(b => " [" + b + "]")));
            });
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(typeof(Forms), Page.ActionSheetSignalName, (page, a) =>
            {
                AndroidHost.Current.PendingChoice = a;
                AndroidHost.Current.Print("Action sheet: " + a.Title + string.Concat(a.Buttons.Concat(new[] { a.Cancel, a.Destruction }).Where(b => b != null).Select(b => " [" + b + "]")));
            });
            IsInitialized = true;
        }

        sealed class StandInDeviceInfo : DeviceInfo
        {
            public override Size PixelScreenSize => new Size(1080, 1920);
            public override Size ScaledScreenSize => new Size(360, 640);
            public override double ScalingFactor => 3;
        }
        sealed class StandInSystemResources : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }
        /// <summary>Application.Properties, kept for the life of the process.</summary>
        sealed class StandInProperties : IDeserializer
        {
            IDictionary<string, object> saved = new Dictionary<string, object>();
            public Task<IDictionary<string, object>> DeserializePropertiesAsync() => Task.FromResult<IDictionary<string, object>>(new Dictionary<string, object>(saved));
            public Task SerializePropertiesAsync(IDictionary<string, object> properties) { saved = new Dictionary<string, object>(properties); return Task.CompletedTask; }
        }
        sealed class StandInTicker : Ticker
        {
            Timer t;
            protected override void EnableTimer() => t = new Timer(_ => AndroidHost.Current.Post(() => SendSignals(16)), null, 16, 16);
            protected override void DisableTimer() { t?.Dispose(); t = null; }
        }
        sealed class StandInPlatformServices : IPlatformServices
        {
            public bool IsInvokeRequired => Environment.CurrentManagedThreadId != AndroidHost.Current.MainThreadId;
            public void BeginInvokeOnMainThread(Action action) => AndroidHost.Current.Post(action);
            public Ticker CreateTicker() => new StandInTicker();
            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
            public string GetHash(string input) => GetMD5Hash(input);
            public string GetMD5Hash(string input) { using var md5 = System.Security.Cryptography.MD5.Create(); return BitConverter.ToString(md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(input))).Replace("-", ""); }
            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch { NamedSize.Micro => 10, NamedSize.Small => 12, NamedSize.Large => 22, _ => 14 };
            public Color GetNamedColor(string name) => Color.Default;
            /// <summary>
            /// Always Light in this stub, whereas Forms follows the device's night mode.
            /// </summary>
            public OSAppTheme RequestedTheme => OSAppTheme.Light;
            /// <summary>
            /// Gives an empty stream without fetching the URI, unlike Forms, which downloads its
            /// content.
            /// </summary>
            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => Task.FromResult<Stream>(new MemoryStream());
            /// <summary>
            /// Throws here, while Forms returns the app's isolated storage.
            /// </summary>
            public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();
            /// <summary>
            /// Only writes a log line; Forms opens the URI in another app through an intent.
            /// </summary>
            public void OpenUriAction(Uri uri) => AndroidHost.Current.Log("Forms", "open " + uri);
            public void StartTimer(TimeSpan interval, Func<bool> callback)
            {
                Timer t = null;
                t = new Timer(_ => AndroidHost.Current.Post(() => { if (!callback()) t.Dispose(); }), null, interval, interval);
            }
            public string RuntimePlatform => Device.Android;
            public void QuitApplication() { }
            /// <summary>
            /// A fixed 100 by 40 for every view and any constraints, where Forms measures the
            /// native view within the constraints it is given.
            /// </summary>
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(100, 40));
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement) { OldElement = oldElement; NewElement = newElement; }
        public TElement NewElement { get; private set; }
        public TElement OldElement { get; private set; }
    }

    public interface IVisualElementRenderer : IRegisterable, IDisposable
    {
        VisualElement Element { get; }
        AView View { get; }
        void SetElement(VisualElement element);
    }

    public class FormsViewGroup : global::Android.Views.ViewGroup
    {
        public FormsViewGroup(AContext context) : base(context) { }
        protected FormsViewGroup() { }
        protected override void OnLayout(bool changed, int l, int t, int r, int b) { }
    }

    public abstract class VisualElementRenderer<TElement> : FormsViewGroup, IVisualElementRenderer where TElement : VisualElement
    {
        protected VisualElementRenderer(AContext context) : base(context) { }
        [Obsolete("This constructor is obsolete as of version 2.5. Please use VisualElementRenderer(Context) instead.")]
        protected VisualElementRenderer() { }
        public TElement Element { get; private set; }
        VisualElement IVisualElementRenderer.Element => Element;
        AView IVisualElementRenderer.View => this;
        public event EventHandler<ElementChangedEventArgs<TElement>> ElementChanged;
        public void SetElement(TElement element)
        {
            var old = Element; Element = element;
            OnElementChanged(new ElementChangedEventArgs<TElement>(old, element));
        }
        void IVisualElementRenderer.SetElement(VisualElement element) => SetElement((TElement)element);
        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e) => ElementChanged?.Invoke(this, e);
        protected override void OnLayout(bool changed, int l, int t, int r, int b) { }
        protected override void Dispose(bool disposing) { }
    }

    public abstract class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView> where TView : View where TNativeView : AView
    {
        protected ViewRenderer(AContext context) : base(context) { }
        [Obsolete("This constructor is obsolete as of version 2.5. Please use ViewRenderer(Context) instead.")]
        protected ViewRenderer() { }
        public TNativeView Control { get; private set; }
        protected virtual TNativeView CreateNativeControl() => default;
        protected void SetNativeControl(TNativeView control) { Control = control; AddView(control); }
        protected override void OnElementChanged(ElementChangedEventArgs<TView> e)
        {
            base.OnElementChanged(e);
            if (Control == null && e.NewElement != null) { var c = CreateNativeControl(); if (c != null) SetNativeControl(c); }
        }
        protected override void OnLayout(bool changed, int l, int t, int r, int b) { }
    }

    public class ButtonRenderer : ViewRenderer<Button, global::Android.Widget.Button>
    {
        public ButtonRenderer(AContext context) : base(context) { }
        [Obsolete("This constructor is obsolete as of version 2.5. Please use ButtonRenderer(Context) instead.")]
        public ButtonRenderer() { }
        protected override global::Android.Widget.Button CreateNativeControl() => new global::Android.Widget.Button(Context);
        protected override void OnLayout(bool changed, int l, int t, int r, int b) => base.OnLayout(changed, l, t, r, b);
    }

    public class FormsEditText : global::Android.Widget.EditText { public FormsEditText(AContext context) : base(context) { } }

    public abstract class EntryRendererBase<TControl> : ViewRenderer<Entry, TControl> where TControl : AView
    {
        public EntryRendererBase(AContext context) : base(context) { }
        [Obsolete] protected EntryRendererBase() { }
    }
    public class EntryRenderer : EntryRendererBase<FormsEditText>
    {
        public EntryRenderer(AContext context) : base(context) { }
        [Obsolete("This constructor is obsolete as of version 2.5. Please use EntryRenderer(Context) instead.")]
        public EntryRenderer() { }
        protected override FormsEditText CreateNativeControl() => new FormsEditText(Context);
    }

    public static class ColorExtensions
    {
        public static AColor ToAndroid(this Color self) => new AColor((byte)(self.R * 255), (byte)(self.G * 255), (byte)(self.B * 255), (byte)(self.A * 255));
    }

    public static class Platform
    {
        /// <summary>Renderer registered with [assembly: ExportRenderer] for the element's type (or a base type).</summary>
        public static IVisualElementRenderer CreateRendererWithContext(VisualElement element, AContext context)
        {
            var t = Registrar.Registered.GetHandlerTypeForObject(element);
            // Gives null when no renderer is registered for the element's type, where Forms falls
            // back to a default renderer.
            if (t == null) return null;
            var r = (IVisualElementRenderer)(t.GetConstructor(new[] { typeof(AContext) }) != null ? Activator.CreateInstance(t, context) : Activator.CreateInstance(t));
            r.SetElement(element);
            return r;
        }

        static readonly System.Runtime.CompilerServices.ConditionalWeakTable<VisualElement, IVisualElementRenderer> renderers = new System.Runtime.CompilerServices.ConditionalWeakTable<VisualElement, IVisualElementRenderer>();

        /// <summary>
        /// Finds only renderers that Render made and stored in this table, so any other element
        /// gives null; Forms keeps the renderer on the element itself.
        /// </summary>
        public static IVisualElementRenderer GetRenderer(VisualElement element) => renderers.TryGetValue(element, out var r) ? r : null;

        /// <summary>Gives each element of the page that has a registered renderer its renderer, as the platform does when it draws the page.</summary>
        internal static void Render(Element element, AContext context)
        {
            if (element is VisualElement visual && GetRenderer(visual) == null && Registrar.Registered.GetHandlerTypeForObject(visual) != null)
            {
                var renderer = CreateRendererWithContext(visual, context);
                renderers.Add(visual, renderer);
                // The native view is laid out on the screen once it is attached.
                if (renderer is global::Android.Views.ViewGroup group) AndroidHost.Current.Post(() => group.Layout(0, 0, 1080, 1920));
            }
            if (element is IElementController controller)
                foreach (var child in controller.LogicalChildren.ToArray()) Render(child, context);
        }
    }

    public class FormsApplicationActivity : global::Android.App.Activity
    {
        protected FormsApplicationActivity() { }
        Xamarin.Forms.Application application; bool paused;
        protected void LoadApplication(Xamarin.Forms.Application application)
        {
            if (application == null) throw new ArgumentNullException(nameof(application));
            this.application = application;
            Xamarin.Forms.Application.SetCurrentApplication(application);
            application.SendStart();
            Enable(application.MainPage);
            application.MainPage?.SendAppearing();
            shownPage = (application.MainPage as NavigationPage)?.CurrentPage ?? application.MainPage;
            Enable(shownPage);
            if (shownPage != null) Platform.Render(shownPage, this);
            if (shownPage is TabbedPage firstTabs) { shownTab = firstTabs.CurrentPage; firstTabs.CurrentPageChanged += TabChanged; }
            if (application.MainPage is NavigationPage navigation)
            {
                // The renderers tell a page it appears or disappears as navigation changes it.
                navigation.Pushed += (s, e) => Show(navigation.CurrentPage);
                navigation.Popped += (s, e) => Show(navigation.CurrentPage);
                navigation.PoppedToRoot += (s, e) => Show(navigation.CurrentPage);
            }
        }
        Page shownPage;
        void Show(Page page)
        {
            if (page == shownPage) return;
            if (shownPage is TabbedPage oldTabs) oldTabs.CurrentPageChanged -= TabChanged;
            shownPage?.SendDisappearing();
            shownPage = page;
            Enable(page);
            if (page != null) Platform.Render(page, this);
            if (page is TabbedPage tabs) { shownTab = tabs.CurrentPage; tabs.CurrentPageChanged += TabChanged; }
            page?.SendAppearing();
        }
        /// <summary>A page on screen has its platform: its pending alerts show.</summary>
        static void Enable(Page page)
        {
            if (page == null) return;
            page.IsPlatformEnabled = true;
            if (page is TabbedPage tabs) foreach (var tab in tabs.Children) tab.IsPlatformEnabled = true;
        }
        Page shownTab;
        void TabChanged(object sender, EventArgs e)
        {
            shownTab?.SendDisappearing();
            shownTab = ((TabbedPage)sender).CurrentPage;
            shownTab?.SendAppearing();
        }
        protected override void OnCreate(ABundle savedInstanceState) => base.OnCreate(savedInstanceState);
        protected override void OnResume() { base.OnResume(); if (paused) application?.SendResume(); paused = false; }
        protected override void OnPause() { paused = true; application?.SendSleep(); base.OnPause(); }
    }
}

using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using DrabeLio.Core;
using Xamarin.Forms;

namespace ValneTia.XamarinFormsUI
{
    /// <summary>
    /// An entry whose hint is HintText; PlaceholderColorChanged tells the renderer of a new hint
    /// colour.
    /// </summary>
    public class HintTextField : Entry
    {
        public event Action<HintTextField, Color> PlaceholderColorChanged;

        public string HintText
        {
            get { return Placeholder; }
            set { Placeholder = value; }
        }

        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == PlaceholderColorProperty.PropertyName)
                PlaceholderColorChanged?.Invoke(this, PlaceholderColor);
        }
    }

    public class CPLabel : Label { }

    /// <summary>
    /// The push-to-talk button: its renderer reports the finger going down and up.
    /// </summary>
    public class TouchableButton : Button
    {
        public event Action<TouchableButton> TouchDown;
        public event Action<TouchableButton> TouchUp;

        public void OnTouchDown()
        {
            TouchDown?.Invoke(this);
        }

        public void OnTouchUp()
        {
            TouchUp?.Invoke(this);
        }

        public void SetTextColor(Color color)
        {
            TextColor = color;
        }
    }

    public enum OverlayTextEffect
    {
        None,
        Fade
    }

    /// <summary>
    /// A read-only text over other views: DisplayText shows a message, which with the Fade effect
    /// fades out after EffectTime milliseconds.
    /// </summary>
    public class OverlayText : Entry
    {
        public OverlayTextEffect Effect { get; set; }
        public int EffectTime { get; set; }

        public string DisplayText
        {
            set
            {
                this.AbortAnimation("FadeTo");
                Text = value;
                Opacity = 1;
                if (Effect == OverlayTextEffect.Fade) this.FadeTo(0, (uint)Math.Max(0, EffectTime));
            }
        }
    }

    /// <summary>
    /// The map of routes that its renderer draws; the renderer calls MapIsLoaded once the map is
    /// ready and frames the routes when ResetBounds asks.
    /// </summary>
    public class CTIGoogleMapView : View
    {
        private bool inactiveRoutesVisible;

        public event Action MapLoadEvent;
        public event EventHandler ResetBoundsRequested;

        public double CurLat { get; set; }
        public double CurLong { get; set; }
        public bool CenterOnInitialPoint { get; set; }
        public float Zoom { get; set; }
        public bool AutoResetBoundary { get; set; }
        public ObservableCollection<Route> Routes { get; set; } = new ObservableCollection<Route>();

        /// <summary>
        /// When false, unavailable routes and the own one are hidden.
        /// </summary>
        public bool InactiveRoutesVisible
        {
            get { return inactiveRoutesVisible; }
            set
            {
                inactiveRoutesVisible = value;
                foreach (Route route in Routes.ToList())
                    route.Visible = value || !(route.Status == RouteStatus.Unavailable || route.RouteType == RouteType.Self);
            }
        }

        public void MapIsLoaded()
        {
            MapLoadEvent?.Invoke();
        }

        public void ResetBounds()
        {
            ResetBoundsRequested?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Holds a page's content; the soft keyboard is laid out by the platform, which moves the
    /// content above it.
    /// </summary>
    public class KeyboardContent : ContentView
    {
        public KeyboardContent(View content)
        {
            Content = content;
        }
    }
}

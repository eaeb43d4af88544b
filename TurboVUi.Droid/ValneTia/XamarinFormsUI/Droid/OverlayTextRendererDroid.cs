/*
 * Entry renderer that shows an OverlayText as text the user cannot interact with. Both the hint
 * and the typed text use the element's PlaceholderColor. The native control is made neither
 * clickable nor focusable, so it cannot take input. The nested Init class is empty.
 */
using Android.Content;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using ValneTia.XamarinFormsUI.Droid2019;

namespace ValneTia.XamarinFormsUI.Droid
{
    public class OverlayTextRendererDroid : EntryRenderer
    {
        public OverlayTextRendererDroid()
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement != null)
            {
                OverlayText ot = e.NewElement as OverlayText;

                Control.SetHintTextColor(ot.PlaceholderColor.ToAndroid());
                Control.SetTextColor(ot.PlaceholderColor.ToAndroid());
                // Without focus the field cannot be edited, so it only displays the element's
                // text.
                Control.Clickable = false;
                Control.Focusable = false;
            }
        }

        public class Init
        {
            public Init()
            {
            }
        }
    }
}

/*
 * Entry renderer for HintTextField. It colours the hint with the element's PlaceholderColor, sets
 * fixed padding and applies the textbox drawable as background. When PlaceholderColorChanged fires
 * it applies the same settings again. The nested Init class is empty.
 */
using Android.Content;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using ValneTia.XamarinFormsUI.Droid2019;

namespace ValneTia.XamarinFormsUI.Droid
{
    public class HintTextFieldDroid : EntryRenderer
    {
        public HintTextFieldDroid()
        {
        }

        HintTextField field;       

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement != null)
            {
                field = e.NewElement as HintTextField;
                Control.SetHintTextColor(field.PlaceholderColor.ToAndroid());

                // Padding in pixels: 20 on the left, 5 on the other sides.
                Control.SetPadding(20, 5, 5, 5);

                // Removing before adding keeps the handler from being attached twice when the same
                // element is set again.
                field.PlaceholderColorChanged -= this.textChanged;
                field.PlaceholderColorChanged += this.textChanged;

                this.SetBorderColor(field.PlaceholderColor);
            }
        }

        /// <summary>
        /// Reads the colour from the field's own property, and skips the hint update when no field
        /// is passed.
        /// </summary>
        private void textChanged(HintTextField field, Color c)
        {
            if (field != null)
                Control.SetHintTextColor(field.PlaceholderColor.ToAndroid());
                 
            this.SetBorderColor(c);
        }

        private void SetBorderColor(Color color)
        {
            // Applies the textbox drawable only once the native control exists.
            if(Control != null)
                Control.SetBackgroundResource(Resource.Drawable.textbox);
        }

        public class Init
        {
            public Init()
            {
            }
        }
    }
}

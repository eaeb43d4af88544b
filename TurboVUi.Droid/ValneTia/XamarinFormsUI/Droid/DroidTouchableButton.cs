/*
 * Button renderer that passes native press and release to the TouchableButton element's
 * OnTouchDown and OnTouchUp. The touch handler is attached once per native control and reads the
 * button field, so it always reaches the current element. Text alignment switches to Gravity on
 * press and release, and to TextEnd whenever a child drawable changes state.
 */
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Android;
using Android.Content;
using Android.Views;
using Java.Lang;
using Xamarin.Forms.Internals;
using ValneTia.XamarinFormsUI.Droid2019;

namespace ValneTia.XamarinFormsUI.Droid
{
    public class DroidTouchableButton: ButtonRenderer
    {
        TouchableButton button;

        protected override void OnElementChanged(ElementChangedEventArgs<Button> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement != null)
            {
                button = (TouchableButton)e.NewElement;
                // A new element keeps the native button, whose handler reads the field above.
                if (e.OldElement != null) return;

                Control.Touch += (object sender, global::Android.Views.View.TouchEventArgs e2) =>
                {
                    switch (e2.Event.ActionMasked)
                    {
                        case MotionEventActions.Down:
                            button.OnTouchDown();
                            Control.TextAlignment = global::Android.Views.TextAlignment.Gravity;
                            // Left unhandled so that the native button still gets the press and
                            // raises its normal click.
                            e2.Handled = false;
                            break;
                        case MotionEventActions.Up:
                            button.OnTouchUp();
                            Control.TextAlignment = global::Android.Views.TextAlignment.Gravity;
                            e2.Handled = false;
                            break;
                        default:
                            // Press and release go on to the native button; other touches stop here.
                            e2.Handled = true;
                            break;
                    }
                };
            }
        }
        /// <summary>
        /// Each change in a child's drawable state sets the alignment to TextEnd; a press or
        /// release sets it back to Gravity.
        /// </summary>
        public override void ChildDrawableStateChanged(global::Android.Views.View child)
        {
            base.ChildDrawableStateChanged(child);
            Control.TextAlignment = global::Android.Views.TextAlignment.TextEnd;
        }
    }
}

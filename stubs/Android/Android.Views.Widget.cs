// Stand-in for Android.Views and Android.Widget of Mono.Android: views with touch events, keys,
// spinners and toasts (a toast is printed), the members the app calls.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Runtime;

namespace Android.Views
{
    public class ContextThemeWrapper : ContextWrapper { public ContextThemeWrapper() { } }
    public enum Keycode { Unknown = 0, Back = 4, VolumeUp = 24, VolumeDown = 25, Camera = 27, Headsethook = 79, MediaPlayPause = 85 }
    public enum KeyEventActions { Down = 0, Up = 1, Multiple = 2 }
    public class KeyEvent : Java.Lang.Object
    {
        public KeyEvent(KeyEventActions action, Keycode code) { Action = action; KeyCode = code; }
        public KeyEventActions Action { get; }
        public Keycode KeyCode { get; }
    }
    public enum MotionEventActions { Down = 0, Up = 1, Move = 2, Cancel = 3, Outside = 4, PointerDown = 5, PointerUp = 6 }
    public sealed class MotionEvent : Java.Lang.Object
    {
        public MotionEvent(MotionEventActions a) { ActionMasked = a; }
        public MotionEventActions ActionMasked { get; }
    }
    public enum TextAlignment { Inherit = 0, Gravity = 1, TextStart = 2, TextEnd = 3, Center = 4, ViewStart = 5, ViewEnd = 6 }
    [Flags] public enum GravityFlags { NoGravity = 0, CenterHorizontal = 1, Left = 3, Right = 5, CenterVertical = 16, Center = 17 }
    public interface IViewParent : IJavaObject { }
    public class View : Java.Lang.Object
    {
        public View(Context context) { Context = context; }
        protected View() { Context = AndroidHost.Current.Application; }
        public Context Context { get; }
        public IViewParent Parent { get; internal set; }
        public TextAlignment TextAlignment { get; set; }
        public bool Clickable { get; set; }
        public bool Focusable { get; set; }
        public int BackgroundResource { get; private set; }
        /// <summary>
        /// Does nothing here; Android stores the padding and uses it in layout.
        /// </summary>
        public void SetPadding(int left, int top, int right, int bottom) { }
        public void SetBackgroundResource(int resid) => BackgroundResource = resid;
        public event EventHandler<TouchEventArgs> Touch;
        // host side: a finger down/up on this view; returns TouchEventArgs.Handled
        public bool DispatchTouch(MotionEvent e) { var a = new TouchEventArgs(false, e); Touch?.Invoke(this, a); return a.Handled; }
        public class TouchEventArgs : EventArgs
        {
            public TouchEventArgs(bool handled, MotionEvent e) { Handled = handled; Event = e; }
            public bool Handled { get; set; }
            public MotionEvent Event { get; }
        }
    }
    public abstract class ViewGroup : View, IViewParent
    {
        readonly List<View> children = new List<View>();
        protected ViewGroup(Context context) : base(context) { }
        protected ViewGroup() { }
        /// <summary>
        /// No parent check here: Android throws when the child already has a parent, but this stub
        /// just re-points Parent.
        /// </summary>
        public void AddView(View child) { children.Add(child); child.Parent = this; }
        public void RemoveView(View view) { children.Remove(view); view.Parent = null; }
        public virtual void ChildDrawableStateChanged(View child) { }
        protected abstract void OnLayout(bool changed, int l, int t, int r, int b);
        public IReadOnlyList<View> Children => children;
        // host side
        public void Layout(int l, int t, int r, int b) => OnLayout(true, l, t, r, b);
    }
}
namespace Android.Views.Accessibility
{
    public sealed class AccessibilityEvent : Java.Lang.Object { }
}
namespace Android.Widget
{
    using Android.Views;
    public class TextView : View
    {
        public TextView(Context context) : base(context) { }
        public Color HintTextColor { get; private set; }
        public Color TextColor { get; private set; }
        public void SetHintTextColor(Color color) => HintTextColor = color;
        public void SetTextColor(Color color) => TextColor = color;
    }
    public class EditText : TextView { public EditText(Context context) : base(context) { } }
    public class Button : TextView { public Button(Context context) : base(context) { } }
    public interface ISpinnerAdapter : IJavaObject { int Count { get; } }
    public class ArrayAdapter<T> : Java.Lang.Object, ISpinnerAdapter
    {
        readonly IList<T> objects;
        public ArrayAdapter(Context context, int textViewResourceId, IList<T> objects) { this.objects = objects; }
        public void SetDropDownViewResource(int resource) { }
        public int Count => objects.Count;
    }
    public class Spinner : ViewGroup
    {
        public Spinner(Context context) : base(context) { }
        public ISpinnerAdapter Adapter { get; set; }
        public int SelectedItemPosition { get; private set; }
        public void SetSelection(int position) => SelectedItemPosition = position;
        /// <summary>
        /// Gravity is ignored here; Android applies it when laying out the children.
        /// </summary>
        public void SetGravity(GravityFlags gravity) { }
        protected override void OnLayout(bool changed, int l, int t, int r, int b) { }
    }
    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }
        /// <summary>
        /// Gravity is ignored here; Android applies it when laying out the children.
        /// </summary>
        public void SetGravity(GravityFlags gravity) { }
        protected override void OnLayout(bool changed, int l, int t, int r, int b) { }
    }
    public enum ToastLength { Short = 0, Long = 1 }
    public class Toast : Java.Lang.Object
    {
        readonly string text; Toast(string t) { text = t; }
        /// <summary>
        /// The context and duration are ignored; Show prints the text rather than displaying
        /// anything.
        /// </summary>
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);
        public void Show() => AndroidHost.Current.Print("Toast: " + text);
    }
}

using ValneTia.XamarinFormsUI;
using ValneTia.XamarinFormsUI.Droid;
using Xamarin.Forms;

// Each custom Forms control is drawn by its renderer; without these the PTT button gets no touch
// events and the map stays an empty view.
[assembly: ExportRenderer(typeof(TouchableButton), typeof(DroidTouchableButton))]
[assembly: ExportRenderer(typeof(HintTextField), typeof(HintTextFieldDroid))]
[assembly: ExportRenderer(typeof(OverlayText), typeof(OverlayTextRendererDroid))]
[assembly: ExportRenderer(typeof(CTIGoogleMapView), typeof(CTIGoogleMapViewRendererDroid))]

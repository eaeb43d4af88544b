/*
 * Groups the fill, border and text colour used for each push-to-talk button state, with fixed
 * values for the inactive and transmitting states.
 */
namespace TurboVUiForms
{
    /// <summary>
    /// Holds one state's three colours, set in the constructor and still writable afterwards.
    /// </summary>
    internal class UIColor 
    {
        public Xamarin.Forms.Color MainColor { get; set; }
        public Xamarin.Forms.Color BorderColor { get; set; }
        public Xamarin.Forms.Color TextColor { get; set; }


        public UIColor(Xamarin.Forms.Color main, Xamarin.Forms.Color border, Xamarin.Forms.Color textColor)
        {
            MainColor = main;
            BorderColor = border;
            TextColor = textColor;
        }
    }

    internal class PTTColors
    {
        public UIColor TX { get; set; }
        public UIColor Inactive { get; set; }

        public PTTColors()
        {
            // Inactive has a transparent border and black text; TX below uses white text.
            Inactive = new UIColor(Xamarin.Forms.Color.FromHex("#C8E6C9"), Xamarin.Forms.Color.Transparent, Xamarin.Forms.Color.Black);
            TX = new UIColor(Xamarin.Forms.Color.FromRgb(250, 170, 140), Xamarin.Forms.Color.FromRgb(245, 130, 90), Xamarin.Forms.Color.White);

        }

        
    }
}

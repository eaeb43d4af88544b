/*
 * Shared colors for pages and list views, plus StylePage, which applies the page background.
 */
using Xamarin.Forms;

namespace TurboVUiForms {
    public static class UIConstants {

        static Color backgroundColor;
        public static Color ListViewSeparatorColor = Color.FromRgb(230, 230, 230);
        public static Color ListViewTextColor = Color.FromRgb(75,75,75);
        public static Color ListViewTimeColor = Color.FromRgb(150, 150, 150);
        public static Color ListViewDetailsColor = Color.FromRgb(150, 150, 150);

        /// <summary>
        /// Runs before any member is first used, so backgroundColor is already white when StylePage
        /// reads it.
        /// </summary>
        static UIConstants() {

            backgroundColor = Color.White;


        }

        public static void StylePage(Page page) {

            page.BackgroundColor = backgroundColor;

        }

    }
}

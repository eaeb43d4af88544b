/*
 * Empty class with a parameterless constructor and no state.
 */
using Xamarin.Forms;
using ValneTia.XamarinFormsUI;

namespace ValneTia.XamarinFormsUI.Droid
{
    public class Init
    {
        public Init()
        {
        }        
    }
}

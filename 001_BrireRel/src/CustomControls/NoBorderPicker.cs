/*
 * A Xamarin.Forms Picker subclass that adds no behavior or state.
 */
using Xamarin.Forms;

namespace BrireRel.CustomControls
{
    public class NoBorderPicker : Picker
    {
        public NoBorderPicker()
        {

        }
    }
}

/*
 * Styles the Android native control behind each NoBorderPicker, which the assembly attribute maps
 * to this renderer, by setting its text and background colors once the Forms element is attached.
 */
using Android.Widget;
using BrireRel.CustomControls;
using BrireRel.Droid.CustomRenderers;
using BrireRel.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using View = Android.Views.View;

[assembly: ExportRenderer(typeof(NoBorderPicker), typeof(NoBorderPickerDroidRenderer))]

namespace BrireRel.Droid.CustomRenderers
{
    public class NoBorderPickerDroidRenderer : PickerRenderer
    {
        public NoBorderPickerDroidRenderer()
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Picker> e)
        {
            // The base call creates the native control that the next lines style, so it must come
            // first.
            base.OnElementChanged(e);
            Control.SetTextColor(ConstantValue.TEXT_GRAY.ToAndroid());
            // A plain color replaces the default background drawable, which removes the underline
            // border.
            Control.SetBackgroundColor(ConstantValue.BG_WHITE.ToAndroid());
        }
    }
}

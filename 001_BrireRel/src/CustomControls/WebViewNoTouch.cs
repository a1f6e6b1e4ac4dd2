/*
 * A WebView subclass that adds no members beyond a constructor passing to the base.
 */
using Xamarin.Forms;

namespace BrireRel.CustomControls
{
    public class WebViewNoTouch : WebView
    {
       public WebViewNoTouch():base()            
        {
        }
	}
}

/*
 * Wraps a bound value in an HtmlWebViewSource whose Html is the value's string form, for a WebView
 * to show. A null value gives a source with no Html set. Converting back throws
 * NotImplementedException.
 */
using System;
using Xamarin.Forms;
using System.Globalization;

namespace BrireRel.CustomControls.CustomConverter
{
	public class HtmlSourceConverter : IValueConverter
	{
		public HtmlSourceConverter ()
		{
		}

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var html = new HtmlWebViewSource();
            if (value != null)
            {
                html.Html = value.ToString();
            }

            return html;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    
}

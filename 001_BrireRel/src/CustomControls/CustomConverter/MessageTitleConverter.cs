/*
 * Builds a display title by putting two spaces in front of the bound value; null gives an empty
 * string, and binding back throws.
 */
using System;
using Xamarin.Forms;

namespace BrireRel.CustomControls.CustomConverter
{
    public class MessageTitleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            
            string title = string.Empty;

            if (value != null)
            {
                // A value that is not a string becomes null here, so the title is just the two
                // spaces.
                string datetime = value as string;

                title = "  " + datetime;
            }

            return title;
        }


        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

    }
}

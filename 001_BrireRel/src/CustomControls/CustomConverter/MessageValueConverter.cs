/*
 * Chooses a message icon image path from a status string. Unread messages get the dotted orange
 * icon, every other non-null status gets the plain orange one, and null yields an empty path.
 * Binding back throws.
 */
using System;
using Xamarin.Forms;
using BrireRel.Model;
using BrireRel.Helpers;

namespace BrireRel.CustomControls.CustomConverter
{
    public class MessageValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string returnIconUrl = string.Empty;

            if (value != null)
            {
                // A value that is not a string becomes null here; null never compares equal to the
                // UnRead name, so it gets the plain icon.
                string status = value as string;

                //set icon image depends on the message status
                if (String.Compare(status,EnumMessageStatus.UnRead.ToString(),StringComparison.OrdinalIgnoreCase)==0)
                {
                    // The match against UnRead ignores case, so "unread" or "UNREAD" also selects
                    // the dotted icon.
                    returnIconUrl = "Images/icon_alert_orange_dot";
                }
                else
                {
                    returnIconUrl = "Images/icon_alert_orange";
                }
            }

            return returnIconUrl;
        }


        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

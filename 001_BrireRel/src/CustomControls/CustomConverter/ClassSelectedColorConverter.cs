/*
 * Value converter whose Convert ignores the bound value, parameter and culture and always returns
 * the white background constant; ConvertBack returns null, so the binding works one way only.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using BrireRel.Helpers;
using BrireRel.Model;

namespace BrireRel.CustomControls.CustomConverter
{
    /// <summary>
    /// Class selected color converter.
    /// </summary>

    public class ClassSelectedColorConverter:IValueConverter
    {
        public ClassSelectedColorConverter()
        {
        }

        public object Convert ( object value, Type targetType, object parameter, CultureInfo culture )
        {
            return ConstantValue.BG_WHITE;
        }

        public object ConvertBack ( object value, Type targetType, object parameter, CultureInfo culture )
        {
            return null;
        }
    }
}

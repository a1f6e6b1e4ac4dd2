/*
 * Maps an exam status string to a text colour for bindings. The string is parsed into
 * EnumExamStatus, and each listed status picks a ConstantValue colour, with gray as the fallback.
 * Conversion is one-way, and ConvertBack returns null.
 */
using System;
using Xamarin.Forms;
using BrireRel.Helpers;
using BrireRel.Model;

namespace BrireRel.CustomControls.CustomConverter
{
    public class ExamStatusColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Gray stays for null input and for any parsed status that the switch does not list,
            // Released included.
            Color returnColor = ConstantValue.TEXT_GRAY;

            if (value != null)
            {
                string currentStatus = value as string;

                // Parsing is by member name and case-sensitive: "Marked" yields green, while a
                // string that names no EnumExamStatus member makes Enum.Parse throw.
                switch ((EnumExamStatus)Enum.Parse(typeof(EnumExamStatus), currentStatus))
                {
                    case EnumExamStatus.Released:
                        returnColor = ConstantValue.TEXT_GRAY;
                        break;
                    //冻结
                    case EnumExamStatus.Freezed:
                    // Freezed falls through to this case, so Freezed and Submitted share blue.
                    case EnumExamStatus.Submitted:
                        returnColor = ConstantValue.TEXT_BLUE;
                        break;
                    //已批完
                    case EnumExamStatus.Marked:
                        returnColor = ConstantValue.TEXT_GREEN;
                        break;
                    //未作答
                    case EnumExamStatus.NotAnswer:
                        returnColor = ConstantValue.TEXT_RED;
                        break;
                }
            }

            return returnColor;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}

/*
 * Maps an exam status string to the label text shown for that exam. It parses the string into
 * EnumExamStatus and picks a ConstantValue label for each of the five listed statuses. Null input
 * and any unlisted status give an empty string. Unlike ExamStatusColorConverter, Freezed and
 * Submitted get separate labels here, not a shared result.
 */
using System;
using Xamarin.Forms;
using BrireRel.Model;
using BrireRel.Helpers;

namespace BrireRel.CustomControls
{
    public class ExamStatusConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string returnRes = string.Empty;

            if (value != null)
            {
                string currentStatus = value as string;

                // Parsing is by member name and case-sensitive; a string that names no
                // EnumExamStatus member makes Enum.Parse throw instead of returning the empty
                // label.
                switch ((EnumExamStatus)Enum.Parse(typeof(EnumExamStatus), currentStatus))
                {
                    case EnumExamStatus.Released:
                        returnRes = ConstantValue.LABEL_START_EXAM;
                        break;
                    //冻结
                    case EnumExamStatus.Freezed:
                        returnRes = ConstantValue.LABEL_SUBMITTED_EXAM;
                        break;
                    //已批完
                    case EnumExamStatus.Marked:
                        returnRes = ConstantValue.LABEL_CORRECT_PERCENTAGE;
                        break;
                    //未作答
                    case EnumExamStatus.NotAnswer:
                        returnRes = ConstantValue.LABEL_EXAM_MISSED;
                        break;
                    //已提交
                    case EnumExamStatus.Submitted:
                        returnRes = ConstantValue.LABEL_EXAM_SUBMITTED;
                        break;
                }
            }

            return returnRes;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Conversion is one-way, so a two-way binding on this converter fails when writing
            // back.
            throw new NotImplementedException();
        }
    }
}

/*
 * Turns an exam status name from a binding into the label text shown for it, parsing the string
 * into EnumExamStatus and mapping each known status to a label constant. A null value, and any
 * status without a case, yields an empty string; ConvertBack returns null.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using BrireRel.Helpers;
using BrireRel.Model;

namespace BrireRel.CustomControls.CustomConverter
{
    public class ExamStatusConverter : IValueConverter
    {
        public ExamStatusConverter()
        {
        }

        public object Convert (object value, Type targetType, object parameter, CultureInfo culture)
        {
            var status = string.Empty;
            if (value != null) {
                var status_string = value as string;
                // Enum.Parse is case-sensitive here and throws if the text is not a member name of
                // EnumExamStatus.
                var exam_status = (EnumExamStatus)Enum.Parse (typeof(EnumExamStatus), status_string);
                switch (exam_status) {
                // Draft and Send both show the draft label.
                case EnumExamStatus.Draft:
                case EnumExamStatus.Send:
                    status = ConstantValue.LABEL_EXAM_DRAFT;
                    break;
                case EnumExamStatus.Released:
                    status = ConstantValue.LABEL_EXAM_RELEASED;
                    break;
                case EnumExamStatus.Freezed:
                    status = ConstantValue.LABEL_SUBMITTED_EXAM;
                    break;
                case EnumExamStatus.Marked:
                    status = ConstantValue.LABEL_EXAM_MARKED;
                    break;
                default:
                    break;
                }
            }
            return status;
        }

        public object ConvertBack (object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}

/*
 * Three one-way binding converters turn an exam status string into the text of an action label,
 * each mapping the same EnumExamStatus values to a different action slot. Each parses the bound
 * string into EnumExamStatus and picks a ConstantValue label by status. It returns an empty string
 * for a null value or for a status its switch sets nothing for. Parsing is case-sensitive, so a
 * string that names no enum member makes Enum.Parse throw.
 */
using BrireRel.Helpers;
using BrireRel.Model;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace BrireRel.CustomControls.CustomConverter
{
    /// <summary>
    /// First action label: Draft and Send share the setup-answer label, Freezed gets mark-answer,
    /// Marked gets result, and Released keeps the empty string.
    /// </summary>
    public class ExamActionConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            String result = string.Empty;
            if (value != null)
            {
                String examStatus = value as String;
                EnumExamStatus enumExamStatus = (EnumExamStatus)Enum.Parse(typeof(EnumExamStatus), examStatus);

                switch (enumExamStatus)
                {
                    case EnumExamStatus.Draft:
                    case EnumExamStatus.Send:
                        result = ConstantValue.LABEL_EXAM_SETUP_ANSWER;
                        break;
                    // Released is matched but sets nothing, so it returns the empty string just as
                    // a status with no case does.
                    case EnumExamStatus.Released:
                        break;
                    case EnumExamStatus.Freezed:
                        result = ConstantValue.LABEL_EXAM_MARK_ANSWER;
                        break;
                    case EnumExamStatus.Marked:
                        result = ConstantValue.LABEL_EXAM_RESULT;
                        break;
                }

            }
            return result;
        }

        /// <summary>
        /// Returns null; labels are never turned back into statuses.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }

    /// <summary>
    /// Second action label: publish for Draft and Send, collect for Released, finish-mark for
    /// Freezed; Marked and any other status fall to default and return the empty string.
    /// </summary>
    public class ExamActionSecondConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            String result = string.Empty;
            if (value != null)
            {
                String examStatus = value as String;
                EnumExamStatus enumExamStatus = (EnumExamStatus)Enum.Parse(typeof(EnumExamStatus), examStatus);

                switch (enumExamStatus)
                {
                    case EnumExamStatus.Draft:
                    case EnumExamStatus.Send:
                        result = ConstantValue.LABEL_EXAM_PUBLISH;
                        break;
                    case EnumExamStatus.Released:
                        result = ConstantValue.LABEL_EXAM_COLLECT;
                        break;
                    case EnumExamStatus.Freezed:
                        result = ConstantValue.LABEL_EXAM_FINISH_MARK;
                        break;
                    default:
                        break;
                }
            }
            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }

    /// <summary>
    /// Third action label: only Draft and Send yield the delete label, and every other status
    /// returns the empty string.
    /// </summary>
    public class ExamActionThirdConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            String result = string.Empty;
            if (value != null)
            {
                String examStatus = value as String;
                EnumExamStatus enumExamStatus = (EnumExamStatus)Enum.Parse(typeof(EnumExamStatus), examStatus);

                switch (enumExamStatus)
                {
                    case EnumExamStatus.Draft:
                    case EnumExamStatus.Send:
                        result = ConstantValue.LABEL_EXAM_DELETE;
                        break;
                    default:
                        break;
                }
            }
            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}

using System;
using System.Globalization;
using Xamarin.Forms;
using BrireRel.Model;

namespace BrireRel.CustomControls.CustomConverter
{
    /// <summary>
    /// The score shows only for a marked exam, beside its 正确率 label.
    /// </summary>
    public class ExamScoreVisibleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value as string == EnumExamStatus.Marked.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

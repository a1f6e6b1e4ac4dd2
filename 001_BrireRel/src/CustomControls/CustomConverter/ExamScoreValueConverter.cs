using System;
using System.Globalization;
using Xamarin.Forms;

namespace BrireRel.CustomControls.CustomConverter
{
    /// <summary>
    /// Shows a whole-percent score as text, e.g. 74 gives "74%". A null value gives an empty
    /// label, and a score that cannot be computed (no total) gives "0%".
    /// </summary>
    public class ExamScoreValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return string.Empty;
            var percentage = System.Convert.ToDouble(value, CultureInfo.InvariantCulture);
            if (double.IsNaN(percentage) || double.IsInfinity(percentage))
                percentage = 0;
            return Math.Round(percentage) + "%";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

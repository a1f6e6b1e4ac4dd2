using System;

namespace BrireRel.CustomControls.CustomConverter
{
	/// <summary>
	/// Submit exam value converter.
	/// </summary>
	public class SubmitExamValueConverter : Xamarin.Forms.IValueConverter
	{

		/// <summary>
		/// Converts a bool to its inverse; false when the value is missing.
		/// </summary>
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// A null value gives false, so submitting stays disabled until the flag is set.
			bool IsEnable = false;
			if (value != null) {
				// A non-null value must be a boxed bool. True becomes false and false becomes
				// true.
				bool v = (bool)value;
				IsEnable = !v;
			}

			return IsEnable;
		}

		/// <summary>
		/// Convert back.
		/// </summary>
		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotImplementedException ();
		}
	}
}

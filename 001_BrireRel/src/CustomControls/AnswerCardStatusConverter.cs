using System;

namespace BrireRel.CustomControls
{
	/// <summary>
	/// Answer card status converter.
	/// </summary>
	public class AnswerCardStatusConverter : Xamarin.Forms.IValueConverter
	{

		/// <summary>
		/// Converts a status string to bool; true when it is a draft or missing.
		/// </summary>
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// A null status counts as a draft and shows.
			bool IsShow = true;
			if (value != null) {
				string v = value as string;

				// Case is ignored, so "Draft" and "DRAFT" show. Any other status hides.
				if (v.ToLower() != "draft") {
					IsShow = false;
				}
			}

			return IsShow;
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

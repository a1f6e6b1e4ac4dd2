/*
 * Turns an exam status string into the caption for an edit action: Draft and Send give the edit
 * label, while null or any other status gives an empty string.
 */
using System;
using Xamarin.Forms;
using BrireRel.Helpers;
using BrireRel.Model;

namespace BrireRel.CustomControls.CustomConverter
{
	public class ExamActionFourthConverter : IValueConverter
	{
		public ExamActionFourthConverter ()
		{
		}

		public object Convert (object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			var returnValue = string.Empty;
			if (value != null) {
				var status = value as string;
				// Parsing is case-sensitive and throws for a name that is not in EnumExamStatus,
				// so the bound value must be a valid status name.
				EnumExamStatus enumStatus = (EnumExamStatus)Enum.Parse (typeof(EnumExamStatus), status);
				switch (enumStatus)
				{
				case EnumExamStatus.Draft:
				case EnumExamStatus.Send:
					returnValue = ConstantValue.LABEL_EXAM_EDIT;
					break;
				default:
					break;
				}
			}
			return returnValue;
		}

		public object ConvertBack (object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// The binding is one-way only, so any write back from the view throws.
			throw new NotSupportedException ();
		}
	}
}

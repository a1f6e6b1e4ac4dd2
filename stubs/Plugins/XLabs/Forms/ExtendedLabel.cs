// Stand-in for XLabs.Forms ExtendedLabel: a Label that can be underlined.
using Xamarin.Forms;

namespace XLabs.Forms.Controls
{
    public class ExtendedLabel : Label
    {
        /// <summary>Kept in the label's TextDecorations.</summary>
        public bool IsUnderline
        {
            get { return (TextDecorations & TextDecorations.Underline) != 0; }
            set { TextDecorations = value ? TextDecorations | TextDecorations.Underline : TextDecorations & ~TextDecorations.Underline; }
        }
    }
}

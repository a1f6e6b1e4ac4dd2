using Xamarin.Forms;

namespace BrireRel.CustomControls
{
    /// <summary>
    /// Entry drawn with an underline only; it differs from Entry by type, for the platform.
    /// </summary>
    public class UnderlineEntry : Entry
    {
    }
}

using OxyPlot.Xamarin.Forms;

namespace BrireRel.CustomControls
{
    /// <summary>
    /// The app's chart view; it differs from PlotView by type, for the platform.
    /// </summary>
    public class CustomPlotView : PlotView
    {
    }
}

// Stand-in of Android.Views.ViewGroup: as on Android, a view group will not draw until told otherwise.
namespace Android.Views
{
	public class ViewGroup : View
	{
		public ViewGroup() => SetWillNotDraw(true);
	}
}

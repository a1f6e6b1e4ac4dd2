/*
 * Subclass of ExtendedEntry that adds no members or behavior.
 */
using XLabs.Forms.Controls;

namespace BrireRel.CustomControls
{
	public class BorderEntry: ExtendedEntry
	{
		public BorderEntry ()
		{

		}
			
	}
}

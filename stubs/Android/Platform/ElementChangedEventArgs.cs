// Stand-in of Xamarin.Forms.Platform.Android.ElementChangedEventArgs.
using System;

namespace Xamarin.Forms.Platform.Android
{
	public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
	{
		/// <summary>
		/// Only NewElement here; the real args also carry OldElement.
		/// </summary>
		public ElementChangedEventArgs(TElement newElement) { NewElement = newElement; }

		public TElement NewElement { get; }
	}
}

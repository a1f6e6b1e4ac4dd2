/*
 * Sets the IoC container from the given setup first, then sets up the global styles and opens
 * HomePage inside a navigation stack; the lifecycle hooks do nothing.
 */
using Autofac;
using BrireRel.Pages;
using Toasts.Forms.Plugin.Abstractions;
using Xamarin.Forms;

namespace BrireRel
{
	public class App : Application
	{
		public App (AppSetup setup)
		{
			// Setup IoC container
			AppContainer.Container = setup.CreateContainer ();

			GlobalResource.InitiaizeStyles ();

			MainPage = new NavigationPage(new HomePage());
		}

		protected override void OnStart ()
		{
		}

		protected override void OnSleep ()
		{
		}

		protected override void OnResume ()
		{
		}
	}
}

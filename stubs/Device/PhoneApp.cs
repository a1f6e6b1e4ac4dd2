// Stands in for the Android head's MainActivity: sets the phone up for this app (server, screen, services) and starts it.
using System;
using System.Linq;
using BrireRel.CustomControls;
using BrireRel.Dependency;
using BrireRel.Helpers;
using OxyPlot.Series;
using OxyPlot.Xamarin.Forms;
using Toasts.Forms.Plugin.Abstractions;
using Xamarin.Forms;

namespace BrireRel.Droid
{
	public partial class Phone
	{
		public const string DefaultServer = "http://127.0.0.1:5080";

		/// <summary>
		/// Starts new App(setup) on this phone, talking to the server (else $BRIREREL_SERVER, else
		/// DefaultServer). Returns what was printed.
		/// </summary>
		public string Start(AppSetup setup, string server = null)
		{
			server = (server ?? Environment.GetEnvironmentVariable("BRIREREL_SERVER") ?? DefaultServer).TrimEnd('/');
			ConstantValue.SERVER_HOST = server;
			ConstantValue.WEB_SERVICE_ADDRESS = server + "/api";
			Utility.ScreenWidth = ScreenWidth;
			Utility.ScreenHeight = ScreenHeight;
			DependencyService.RegisterSingleton<IPicture>(new PictureStore(System.IO.Path.Combine(DataFolder, "pictures")));
			DependencyService.RegisterSingleton<IAppVersion>(new AppVersion());
			DependencyService.RegisterSingleton<IAndroidMethods>(new AndroidMethods(this));
			DependencyService.RegisterSingleton<IDrawingImage>(new DrawingImage());
			DependencyService.RegisterSingleton<IToastNotificator>(new ToastNotificator(this));
			Describers.Add(e => e is DrawingView d ? $"DrawingView {d.Strokes.Count} strokes{(d.IsEnabled ? " *draw" : " (disabled)")}" : null);
			Describers.Add(e => e is PlotView plot ? $"{e.GetType().Name} {string.Join("; ", plot.Model?.Series.Select(Chart) ?? Enumerable.Empty<string>())}" : null);
			Drawers.Add((e, points) =>
			{
				if (!(e is DrawingView d)) return false;
				d.AddStroke(points);
				return true;
			});
			return Start(() => new App(setup));
		}

		/// <summary>What a chart shows: a line's points, a pie's slices.</summary>
		static string Chart(Series series)
		{
			switch (series)
			{
				case LineSeries line: return "line " + string.Join(" ", line.Points.Select(p => $"({p.X:0.##},{p.Y:0.##})"));
				case PieSeries pie: return "pie " + string.Join(" | ", pie.Slices.Select(s => (string.IsNullOrEmpty(s.Label) ? "" : s.Label + " ") + s.Value.ToString("0.##")));
				default: return series.GetType().Name;
			}
		}
	}
}

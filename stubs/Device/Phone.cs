// Stands in for the Android phone and the Xamarin.Forms Android platform: starts the app, shows its pages, alerts and toasts.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace BrireRel.Droid
{
	/// <summary>
	/// The phone the app runs on. Xamarin.Forms state is global, so one phone is in use at a time
	/// (the latest made); Dispose it before making the next.
	/// </summary>
	public partial class Phone : IDisposable
	{
		public const int ScreenWidth = 360, ScreenHeight = 640;

		public static Phone Current { get; private set; }

		readonly StringBuilder _printed = new StringBuilder();
		readonly List<object> _dialogs = new List<object>();
		readonly List<string> _toasts = new List<string>();
		List<Page> _shown = new List<Page>();

		public MainLoop Loop { get; } = new MainLoop();
		public Application App { get; private set; }
		/// <summary>The app closed itself or was left with the back button.</summary>
		public bool Closed { get; private set; }
		/// <summary>Exceptions the app let out on the main thread (each a crash on a real phone).</summary>
		public List<Exception> Crashes { get; } = new List<Exception>();
		/// <summary>Where the phone keeps the app's files.</summary>
		public string DataFolder { get; set; } = Environment.GetEnvironmentVariable("BRIREREL_DATA") ?? Path.Combine(Path.GetTempPath(), "brirerel-device");
		/// <summary>Also told each printed line as it happens (the console writes them out).</summary>
		public Action<string> Echo;

		public Phone()
		{
			Current?.Dispose();
			Current = this;
			HttpWatch.Start();
			Xamarin.Forms.Device.PlatformServices = new PlatformServices(this);
			Xamarin.Forms.Device.Info = new PhoneDeviceInfo();
			Xamarin.Forms.Device.SetIdiom(TargetIdiom.Phone);
			Xamarin.Forms.Device.SetFlags(new List<string>());
			Ticker.SetDefault(null);
			DependencyService.RegisterSingleton<ISystemResourcesProvider>(new SystemResourcesProvider());
			Loop.Crashed = e => { Crashes.Add(e); Print("[crash] " + e.GetType().Name + ": " + e.Message + Environment.NewLine + e.StackTrace); };
			Loop.AfterEach = UpdateScreen;
			Loop.WaitsForUser = () => _dialogs.Count > 0 || _toasts.Count > 0;
			MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, a) =>
			{
				_dialogs.Add(a);
				Print(DialogLine(a));
			});
			MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (page, a) =>
			{
				_dialogs.Add(a);
				Print(DialogLine(a));
			});
		}

		/// <summary>Starts the app as the Android head does: builds it, starts it and shows its main page. Returns what was printed.</summary>
		public string Start(Func<Application> createApp)
		{
			Loop.Post(() =>
			{
				App = createApp();
				Application.Current = App;
				App.SendStart();
			});
			return RunUntilIdle();
		}

		/// <summary>Runs the main loop until the app is idle; returns what was printed since the last call.</summary>
		public string RunUntilIdle()
		{
			Loop.RunUntilIdle();
			return TakePrinted();
		}

		public void Print(string line)
		{
			lock (_printed)
				_printed.AppendLine(line);
			Echo?.Invoke(line);
		}

		string TakePrinted()
		{
			lock (_printed)
			{
				var text = _printed.ToString();
				_printed.Clear();
				return text;
			}
		}

		/// <summary>Shows a toast until its time has passed on the phone's clock; the task ends then (not tapped).</summary>
		public Task<bool> Toast(string text, TimeSpan duration)
		{
			var gone = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
			lock (_toasts) _toasts.Add(text);
			Print("[toast] " + text);
			Loop.StartTimer(duration, () =>
			{
				lock (_toasts) _toasts.Remove(text);
				gone.TrySetResult(false);
				return false;
			});
			return gone.Task;
		}

		public void Close()
		{
			if (Closed) return;
			Closed = true;
			Print("[app closed]");
		}

		/// <summary>The page on the screen: the top of the modal stack, else the main page, down to a container's current page.</summary>
		public Page CurrentPage => ShownPages().LastOrDefault();

		List<Page> ShownPages()
		{
			var pages = new List<Page>();
			if (App == null || Closed) return pages;
			var page = App.MainPage?.Navigation.ModalStack.LastOrDefault() ?? App.MainPage;
			for (; page != null; page = (page as IPageContainer<Page>)?.CurrentPage)
				pages.Add(page);
			return pages;
		}

		/// <summary>
		/// What the platform's renderers do as pages come and go: the pages that left the screen get
		/// Disappearing, those that came get IsPlatformEnabled and Appearing; the new page is printed.
		/// </summary>
		void UpdateScreen()
		{
			for (int round = 0; round < 20; round++)
			{
				var shown = ShownPages();
				foreach (var page in shown)
					foreach (var e in Enumerable.Prepend(page.Descendants().OfType<VisualElement>(), page))
						e.IsPlatformEnabled = true;
				if (shown.SequenceEqual(_shown)) return;
				var old = _shown;
				_shown = shown;
				foreach (var page in Enumerable.Reverse(old).Where(p => !shown.Contains(p)))
					page.SendDisappearing();
				if (shown.Count > 0 && shown[0] != old.FirstOrDefault())
					shown[0].Layout(new Rectangle(0, 0, ScreenWidth, ScreenHeight));
				else if (shown.Count > 0)
					shown[0].ForceLayout();
				if (shown.LastOrDefault() != old.LastOrDefault() && shown.Count > 0)
					Print("[page] " + Describe(shown.Last()));
				foreach (var page in shown.Where(p => !old.Contains(p)))
					page.SendAppearing();
			}
		}

		static string Describe(Page page) => page.GetType().Name + (string.IsNullOrEmpty(page.Title) ? "" : " \"" + page.Title + "\"");

		static IEnumerable<string> SheetButtons(ActionSheetArguments a) =>
			Enumerable.Prepend(a.Buttons ?? Enumerable.Empty<string>(), a.Destruction).Append(a.Cancel).Where(b => b != null);

		/// <summary>Presses a button of the alert or action sheet that waits (the latest first).</summary>
		string Answer(string text)
		{
			for (int i = _dialogs.Count - 1; i >= 0; i--)
			{
				if (_dialogs[i] is AlertArguments alert && (text == alert.Accept || text == alert.Cancel))
				{
					_dialogs.RemoveAt(i);
					alert.SetResult(text == alert.Accept && alert.Accept != null);
					return null;
				}
				if (_dialogs[i] is ActionSheetArguments sheet && SheetButtons(sheet).Contains(text))
				{
					_dialogs.RemoveAt(i);
					sheet.SetResult(text);
					return null;
				}
			}
			return "no alert waits with the button " + text;
		}

		/// <summary>The back button on a dialog cancels it.</summary>
		bool CancelDialog()
		{
			if (_dialogs.Count == 0) return false;
			var dialog = _dialogs[_dialogs.Count - 1];
			_dialogs.RemoveAt(_dialogs.Count - 1);
			if (dialog is AlertArguments alert) alert.SetResult(false);
			else ((ActionSheetArguments)dialog).SetResult(((ActionSheetArguments)dialog).Cancel);
			return true;
		}

		string DialogText()
		{
			var sb = new StringBuilder();
			lock (_toasts)
				foreach (var t in _toasts)
					sb.AppendLine("shows: [toast] " + t);
			foreach (var d in _dialogs)
				sb.AppendLine("waits: " + DialogLine(d));
			return sb.ToString();
		}

		static string DialogLine(object dialog) => dialog is AlertArguments a
			? $"[alert] {a.Title}: {a.Message} [{string.Join("] [", new[] { a.Accept, a.Cancel }.Where(b => b != null))}]"
			: $"[action sheet] {((ActionSheetArguments)dialog).Title} [{string.Join("] [", SheetButtons((ActionSheetArguments)dialog))}]";

		public void Dispose()
		{
			MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
			MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName);
			if (Application.Current == App && App != null) Application.ClearCurrent();
			if (Current != this) return;
			Current = null;
			// The app ends with its phone: its pages' subscriptions live on until the GC takes them
			// and would answer the next phone's messages (open exams, start timers there).
			typeof(MessagingCenter).GetMethod("ClearSubscribers", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
		}
	}
}

// Stands in for Xamarin.Forms.Platform.Android's platform services: Device.PlatformServices, system styles, ticker, screen info.
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace BrireRel.Droid
{
	public sealed class PlatformServices : IPlatformServices
	{
		readonly Phone _phone;
		static readonly HttpClient s_http = new HttpClient();

		public PlatformServices(Phone phone) { _phone = phone; }

		public bool IsInvokeRequired => _phone.Loop.IsInvokeRequired;
		public string RuntimePlatform => Xamarin.Forms.Device.Android;
		/// <summary>
		/// Always Light here, whereas Xamarin.Forms on Android reports the theme from the system's
		/// night mode.
		/// </summary>
		public OSAppTheme RequestedTheme => OSAppTheme.Light;

		public void BeginInvokeOnMainThread(Action action) => _phone.Loop.Post(action);
		public void StartTimer(TimeSpan interval, Func<bool> callback) => _phone.Loop.StartTimer(interval, callback);
		public Ticker CreateTicker() => new LoopTicker(_phone.Loop);
		public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

		public string GetHash(string input) => GetMD5Hash(input);
		public string GetMD5Hash(string input)
		{
			using (var md5 = MD5.Create())
				return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
		}

		// Android's sizes (sp) of the named font sizes.
		public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
		{
			switch (size)
			{
				case NamedSize.Micro: return 10;
				case NamedSize.Small: return 14;
				case NamedSize.Medium: return 17;
				case NamedSize.Large: return 22;
				case NamedSize.Body: return 16;
				case NamedSize.Caption: return 12;
				case NamedSize.Header: return 96;
				case NamedSize.Title: return 24;
				case NamedSize.Subtitle: return 16;
				default: return 14;
			}
		}

		public Color GetNamedColor(string name) => Color.Default;

		public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
		{
			var response = await s_http.GetAsync(uri, cancellationToken);
			response.EnsureSuccessStatusCode();
			return await response.Content.ReadAsStreamAsync();
		}

		public IIsolatedStorageFile GetUserStoreForApplication() => new FolderStorage(Path.Combine(_phone.DataFolder, "isolated"));

		/// <summary>
		/// Only prints the address here, whereas the Android platform starts an activity to view
		/// the URI.
		/// </summary>
		public void OpenUriAction(Uri uri) => _phone.Print("[open] " + uri);

		public void QuitApplication() => _phone.Close();

		/// <summary>
		/// What a native view would measure: text at about 0.6 em a character, wrapped to the width;
		/// other views 40 x 40.
		/// </summary>
		public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
		{
			string text = null;
			double font = 14;
			switch (view)
			{
				case Label l: text = l.Text ?? l.FormattedText?.ToString(); font = l.FontSize; break;
				case Button b: text = b.Text; font = b.FontSize; break;
				case Entry e: text = string.IsNullOrEmpty(e.Text) ? e.Placeholder : e.Text; font = e.FontSize; break;
				case Editor e: text = e.Text; font = e.FontSize; break;
				case Picker p: text = p.SelectedItem?.ToString() ?? p.Title; font = p.FontSize; break;
			}
			if (text == null && !(view is Label || view is Button || view is Entry || view is Editor || view is Picker))
				return new SizeRequest(new Size(Math.Min(40, widthConstraint), Math.Min(40, heightConstraint)));
			// The size is estimated from the text length here, not measured by a native view as on
			// Android. For example, a Button with 10 characters at 14 sp is 10 * 14 * 0.6 + 16 =
			// 100 wide and 1 * 14 * 1.3 + 16 = 34.2 tall. With a width limit of 60, it wraps to
			// ceil(100 / 60) = 2 lines.
			double width = (text ?? "").Length * font * 0.6 + (view is Label ? 0 : 16);
			double lines = 1;
			if (!double.IsInfinity(widthConstraint) && widthConstraint > 0 && width > widthConstraint)
			{
				lines = Math.Ceiling(width / widthConstraint);
				width = widthConstraint;
			}
			double height = lines * font * 1.3 + (view is Label ? 0 : 16);
			return new SizeRequest(new Size(width, height), new Size(Math.Min(width, font), height));
		}
	}

	/// <summary>The system styles (Device.Styles) that the Android platform provides.</summary>
	public sealed class SystemResourcesProvider : ISystemResourcesProvider
	{
		public IResourceDictionary GetSystemResources()
		{
			var resources = new ResourceDictionary();
			void Add(string key, double size) =>
				resources[key] = new Style(typeof(Label)) { Setters = { new Setter { Property = Label.FontSizeProperty, Value = size } } };
			Add(Xamarin.Forms.Device.Styles.TitleStyleKey, 24);
			Add(Xamarin.Forms.Device.Styles.SubtitleStyleKey, 16);
			Add(Xamarin.Forms.Device.Styles.BodyStyleKey, 16);
			Add(Xamarin.Forms.Device.Styles.CaptionStyleKey, 12);
			Add(Xamarin.Forms.Device.Styles.ListItemTextStyleKey, 16);
			Add(Xamarin.Forms.Device.Styles.ListItemDetailTextStyleKey, 14);
			return resources;
		}
	}

	/// <summary>A phone with animations turned off: every animation ends at once, as on Android with the animator scale at 0.</summary>
	sealed class LoopTicker : Ticker
	{
		readonly MainLoop _loop;
		bool _enabled;
		public LoopTicker(MainLoop loop) { _loop = loop; }
		public override bool SystemEnabled => false;
		protected override void EnableTimer()
		{
			_enabled = true;
			_loop.Post(() => { if (_enabled) SendSignals(long.MaxValue); });
		}
		protected override void DisableTimer() => _enabled = false;
	}

	/// <summary>A 360 x 640 dp phone screen at 3 pixels a dp, held upright.</summary>
	sealed class PhoneDeviceInfo : DeviceInfo
	{
		public PhoneDeviceInfo() { CurrentOrientation = DeviceOrientation.Portrait; }
		public override Size PixelScreenSize => new Size(Phone.ScreenWidth * 3, Phone.ScreenHeight * 3);
		public override Size ScaledScreenSize => new Size(Phone.ScreenWidth, Phone.ScreenHeight);
		public override double ScalingFactor => 3;
	}

	/// <summary>The app's private storage, a folder on disk.</summary>
	sealed class FolderStorage : IIsolatedStorageFile
	{
		readonly string _root;
		public FolderStorage(string root) { _root = root; Directory.CreateDirectory(root); }
		string Full(string path) => Path.Combine(_root, path.TrimStart('/', '\\'));
		public Task CreateDirectoryAsync(string path) { Directory.CreateDirectory(Full(path)); return Task.CompletedTask; }
		public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));
		public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));
		public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));
		public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => Task.FromResult<Stream>(File.Open(Full(path), mode, access));
		public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(File.Open(Full(path), mode, access, share));
	}
}

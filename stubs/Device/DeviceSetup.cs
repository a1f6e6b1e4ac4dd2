// Stands in for the Android head's AppSetup and XLabs' Android device services (device id, photo picker, GPS).
using System;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using Autofac;
using XLabs.Platform.Device;
using XLabs.Platform.Services.Geolocation;
using XLabs.Platform.Services.Media;

namespace BrireRel.Droid
{
	/// <summary>The app's services plus the phone's own, as the Android head registers them.</summary>
	public class DeviceSetup : AppSetup
	{
		protected override void RegisterDependencies(ContainerBuilder cb)
		{
			base.RegisterDependencies(cb);
			cb.RegisterInstance<IDevice>(new PhoneDevice(Phone.Current.DataFolder));
			cb.RegisterInstance<IGeolocator>(new PhoneGeolocator());
		}
	}

	public sealed class PhoneDevice : IDevice
	{
		public PhoneDevice(string folder)
		{
			Directory.CreateDirectory(folder);
			// Like ANDROID_ID: made once, then the same on every start.
			var idFile = Path.Combine(folder, "device-id");
			if (!File.Exists(idFile)) File.WriteAllText(idFile, Guid.NewGuid().ToString("N").Substring(0, 16));
			Id = File.ReadAllText(idFile).Trim();
			MediaPicker = new PhoneMediaPicker(folder);
		}

		public string Id { get; }
		public IMediaPicker MediaPicker { get; }
	}

	/// <summary>
	/// The user picks the file named by BRIREREL_PICK_IMAGE, else the phone's one photo: a 640 x 480
	/// PNG the phone makes. BRIREREL_PICK_IMAGE=none cancels the pick.
	/// </summary>
	public sealed class PhoneMediaPicker : IMediaPicker
	{
		readonly string _folder;
		public PhoneMediaPicker(string folder) { _folder = folder; }

		public Task<MediaFile> SelectPhotoAsync(CameraMediaStorageOptions options)
		{
			var path = Environment.GetEnvironmentVariable("BRIREREL_PICK_IMAGE");
			if (path == "none") return Task.FromCanceled<MediaFile>(new System.Threading.CancellationToken(true));
			if (string.IsNullOrEmpty(path))
			{
				path = Path.Combine(_folder, "photo.png");
				if (!File.Exists(path))
				{
					var photo = new Bitmap(640, 480);
					for (int y = 0; y < 480; y++)
						for (int x = 0; x < 640; x++)
							photo.Set(x, y, (byte)(x * 255 / 640), (byte)(y * 255 / 480), 160);
					photo.Line(100, 240, 540, 240, 12, 0, 0, 0);
					File.WriteAllBytes(path, photo.ToPng());
				}
			}
			Phone.Current?.Print("[picked photo] " + path);
			return Task.FromResult(new MediaFile(() => File.OpenRead(path)));
		}
	}

	/// <summary>The position from BRIREREL_LATITUDE and BRIREREL_LONGITUDE, else the centre of Beijing.</summary>
	public sealed class PhoneGeolocator : IGeolocator
	{
		public Task<Position> GetPositionAsync(int timeout)
		{
			double Read(string name, double fallback) =>
				double.TryParse(Environment.GetEnvironmentVariable(name), NumberStyles.Float, CultureInfo.InvariantCulture, out var v) ? v : fallback;
			return Task.FromResult(new Position { Latitude = Read("BRIREREL_LATITUDE", 39.9042), Longitude = Read("BRIREREL_LONGITUDE", 116.4074) });
		}
	}
}

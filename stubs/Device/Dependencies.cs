// Stands in for the Android head's DependencyService implementations: pictures, app version, closing, drawing, toasts.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using BrireRel.Dependency;
using Toasts.Forms.Plugin.Abstractions;
using Xamarin.Forms;

namespace BrireRel.Droid
{
	/// <summary>Pictures kept as files in the phone's folder, named by the path the app gives.</summary>
	public sealed class PictureStore : IPicture
	{
		readonly string _folder;
		public PictureStore(string folder) { _folder = folder; }

		string PathOf(string filename) => Path.Combine(_folder, filename.Replace("://", "/").TrimStart('/', '\\'));

		public Task<bool> SavePictureToDiskAsync(string filename, byte[] imageData)
		{
			var path = PathOf(filename);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllBytes(path, imageData);
			return Task.FromResult(true);
		}

		public Task<byte[]> FetchPictureFromDiskAsync(string filename) => Task.FromResult(FetchPictureFromDisk(filename));

		/// <summary>Null when no picture of that name is kept.</summary>
		public byte[] FetchPictureFromDisk(string filename)
		{
			var path = PathOf(filename);
			return File.Exists(path) ? File.ReadAllBytes(path) : null;
		}

		public Task DeletePictureFromDiskAsync(string filename)
		{
			var path = PathOf(filename);
			if (File.Exists(path)) File.Delete(path);
			return Task.CompletedTask;
		}

		/// <summary>
		/// Shrinks the picture to fit width x height, keeping its shape, turned 90° first when asked,
		/// as PNG. Only PNG can be decoded here (the phone's own pictures are PNG); other bytes are
		/// returned as they are.
		/// </summary>
		public Task<byte[]> ResizeImage(byte[] data, float width, float height, bool rotate)
		{
			var bitmap = Bitmap.FromPng(data);
			if (bitmap == null) return Task.FromResult(data);
			int w = rotate ? bitmap.Height : bitmap.Width, h = rotate ? bitmap.Width : bitmap.Height;
			double scale = Math.Min(1, Math.Min(width / w, height / h));
			int tw = Math.Max(1, (int)Math.Round(w * scale)), th = Math.Max(1, (int)Math.Round(h * scale));
			return Task.FromResult(bitmap.Transform(rotate ? th : tw, rotate ? tw : th, rotate).ToPng());
		}
	}

	public sealed class AppVersion : IAppVersion
	{
		/// <summary>The version name, from the app's assembly version (major.minor.build).</summary>
		public string GetVersion() => typeof(App).Assembly.GetName().Version?.ToString(3) ?? "1.0.0";
	}

	public sealed class AndroidMethods : IAndroidMethods
	{
		readonly Phone _phone;
		public AndroidMethods(Phone phone) { _phone = phone; }
		public void CloseApp() => _phone.Close();
	}

	/// <summary>Draws the strokes on a white canvas, as the Android head does with a Bitmap and Canvas.</summary>
	public sealed class DrawingImage : IDrawingImage
	{
		public Task<byte[]> ToPngAsync(IEnumerable<IEnumerable<Point>> strokes, double width, double height, Color color, double lineWidth)
		{
			var bitmap = new Bitmap((int)Math.Ceiling(width), (int)Math.Ceiling(height));
			byte r = (byte)(color.R * 255), g = (byte)(color.G * 255), b = (byte)(color.B * 255);
			foreach (var stroke in strokes)
			{
				var points = stroke.ToList();
				for (int i = 0; i < points.Count; i++)
				{
					var from = points[Math.Max(0, i - 1)];
					bitmap.Line(from.X, from.Y, points[i].X, points[i].Y, lineWidth, r, g, b);
				}
			}
			return Task.FromResult(bitmap.ToPng());
		}
	}

	public sealed class ToastNotificator : IToastNotificator
	{
		readonly Phone _phone;
		public ToastNotificator(Phone phone) { _phone = phone; }

		/// <summary>Prints the toast; it is not tapped and goes when its time has passed on the phone's clock.</summary>
		public Task<bool> Notify(ToastNotificationType type, string title, string description, TimeSpan duration) =>
			_phone.Toast($"{type}: {title}: {description?.TrimEnd()}", duration);
	}
}

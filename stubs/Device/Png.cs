// Stands in for Android's Bitmap and Canvas: RGBA pixels, PNG encoding and decoding, lines drawn on them.
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace BrireRel.Droid
{
	public sealed class Bitmap
	{
		public readonly int Width, Height;
		public readonly byte[] Rgba;

		/// <summary>All white.</summary>
		public Bitmap(int width, int height)
		{
			// Android's Bitmap.createBitmap throws for a width or height of zero or less, but here
			// each is raised to 1.
			Width = Math.Max(1, width);
			Height = Math.Max(1, height);
			Rgba = new byte[Width * Height * 4];
			// New pixels start opaque white, whereas a bitmap from Android's createBitmap with an
			// alpha config starts fully transparent.
			Array.Fill(Rgba, (byte)255);
		}

		public void Set(int x, int y, byte r, byte g, byte b)
		{
			// Points outside the bitmap are skipped silently, where Android's setPixel throws, and
			// alpha is always written as 255.
			if (x < 0 || y < 0 || x >= Width || y >= Height) return;
			int i = (y * Width + x) * 4;
			Rgba[i] = r; Rgba[i + 1] = g; Rgba[i + 2] = b; Rgba[i + 3] = 255;
		}

		/// <summary>A line of the given width with round ends, as Paint with a round cap draws it.</summary>
		public void Line(double x0, double y0, double x1, double y1, double width, byte r, byte g, byte b)
		{
			double radius = Math.Max(0.5, width / 2), length = Math.Sqrt((x1 - x0) * (x1 - x0) + (y1 - y0) * (y1 - y0));
			int steps = Math.Max(1, (int)Math.Ceiling(length * 2));
			for (int s = 0; s <= steps; s++)
			{
				double cx = x0 + (x1 - x0) * s / steps, cy = y0 + (y1 - y0) * s / steps;
				for (int y = (int)Math.Floor(cy - radius); y <= (int)Math.Ceiling(cy + radius); y++)
					for (int x = (int)Math.Floor(cx - radius); x <= (int)Math.Ceiling(cx + radius); x++)
						if ((x + 0.5 - cx) * (x + 0.5 - cx) + (y + 0.5 - cy) * (y + 0.5 - cy) <= radius * radius)
							Set(x, y, r, g, b);
			}
		}

		/// <summary>Scaled (each pixel taken from the nearest source pixel) and, when asked, turned 90° clockwise.</summary>
		public Bitmap Transform(int width, int height, bool rotate)
		{
			var result = new Bitmap(rotate ? height : width, rotate ? width : height);
			for (int y = 0; y < height; y++)
				for (int x = 0; x < width; x++)
				{
					int from = ((y * Height / height) * Width + x * Width / width) * 4;
					int tx = rotate ? height - 1 - y : x, ty = rotate ? x : y;
					Array.Copy(Rgba, from, result.Rgba, (ty * result.Width + tx) * 4, 4);
				}
			return result;
		}

		public byte[] ToPng()
		{
			var raw = new MemoryStream();
			for (int y = 0; y < Height; y++)
			{
				raw.WriteByte(0);
				raw.Write(Rgba, y * Width * 4, Width * 4);
			}
			var z = new MemoryStream();
			using (var zlib = new ZLibStream(z, CompressionLevel.Optimal, true))
				raw.WriteTo(zlib);
			var png = new MemoryStream();
			png.Write(Signature, 0, 8);
			var header = new byte[13];
			WriteInt(header, 0, Width); WriteInt(header, 4, Height);
			header[8] = 8; header[9] = 6;
			Chunk(png, "IHDR", header);
			Chunk(png, "IDAT", z.ToArray());
			Chunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		/// <summary>Reads a non-interlaced 8-bit PNG (grey, RGB, grey+alpha or RGBA); null for anything else.</summary>
		public static Bitmap FromPng(byte[] data)
		{
			if (data == null || data.Length < 8 || !data.AsSpan(0, 8).SequenceEqual(Signature)) return null;
			int width = 0, height = 0, type = -1;
			var idat = new MemoryStream();
			for (int p = 8; p + 8 <= data.Length;)
			{
				int length = ReadInt(data, p);
				string name = Encoding.ASCII.GetString(data, p + 4, 4);
				if (length < 0 || p + 12 + length > data.Length) return null;
				if (name == "IHDR")
				{
					width = ReadInt(data, p + 8); height = ReadInt(data, p + 12); type = data[p + 17];
					// Palette (type 3), 16-bit and interlaced images give null here, while
					// Android's BitmapFactory decodes them.
					if (data[p + 16] != 8 || data[p + 20] != 0 || (type != 0 && type != 2 && type != 4 && type != 6)) return null;
				}
				else if (name == "IDAT") idat.Write(data, p + 8, length);
				p += 12 + length;
			}
			int channels = type == 0 ? 1 : type == 2 ? 3 : type == 4 ? 2 : 4;
			if (width <= 0 || height <= 0 || type < 0) return null;
			int stride = width * channels;
			var raw = new byte[height * (stride + 1)];
			idat.Position = 0;
			using (var zlib = new ZLibStream(idat, CompressionMode.Decompress))
			{
				int read = 0, n;
				while (read < raw.Length && (n = zlib.Read(raw, read, raw.Length - read)) > 0) read += n;
				if (read < raw.Length) return null;
			}
			var pixels = new byte[height * stride];
			for (int y = 0; y < height; y++)
			{
				int filter = raw[y * (stride + 1)];
				for (int x = 0; x < stride; x++)
				{
					int a = x >= channels ? pixels[y * stride + x - channels] : 0;
					int b = y > 0 ? pixels[(y - 1) * stride + x] : 0;
					int c = x >= channels && y > 0 ? pixels[(y - 1) * stride + x - channels] : 0;
					int predictor = filter == 1 ? a : filter == 2 ? b : filter == 3 ? (a + b) / 2 : filter == 4 ? Paeth(a, b, c) : 0;
					pixels[y * stride + x] = (byte)(raw[y * (stride + 1) + 1 + x] + predictor);
				}
			}
			var bitmap = new Bitmap(width, height);
			for (int i = 0; i < width * height; i++)
			{
				int s = i * channels, d = i * 4;
				bool grey = channels < 3;
				bitmap.Rgba[d] = pixels[s];
				bitmap.Rgba[d + 1] = pixels[grey ? s : s + 1];
				bitmap.Rgba[d + 2] = pixels[grey ? s : s + 2];
				bitmap.Rgba[d + 3] = channels == 2 ? pixels[s + 1] : channels == 4 ? pixels[s + 3] : (byte)255;
			}
			return bitmap;
		}

		static int Paeth(int a, int b, int c)
		{
			int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
			return pa <= pb && pa <= pc ? a : pb <= pc ? b : c;
		}

		static readonly byte[] Signature = { 137, 80, 78, 71, 13, 10, 26, 10 };
		static readonly uint[] CrcTable = BuildCrcTable();

		static uint[] BuildCrcTable()
		{
			var table = new uint[256];
			for (uint n = 0; n < 256; n++)
			{
				uint c = n;
				for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
				table[n] = c;
			}
			return table;
		}

		static void Chunk(Stream png, string name, byte[] data)
		{
			var head = new byte[8];
			WriteInt(head, 0, data.Length);
			Encoding.ASCII.GetBytes(name, 0, 4, head, 4);
			png.Write(head, 0, 8);
			png.Write(data, 0, data.Length);
			uint crc = 0xFFFFFFFF;
			for (int i = 4; i < 8; i++) crc = CrcTable[(crc ^ head[i]) & 0xFF] ^ (crc >> 8);
			foreach (var b in data) crc = CrcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
			var tail = new byte[4];
			WriteInt(tail, 0, (int)~crc);
			png.Write(tail, 0, 4);
		}

		static void WriteInt(byte[] b, int at, int v) { b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v; }
		static int ReadInt(byte[] b, int at) => b[at] << 24 | b[at + 1] << 16 | b[at + 2] << 8 | b[at + 3];
	}
}

// Stand-in for ExifLib: reads the orientation from a JPEG's EXIF (APP1) segment.
using System.IO;
using System.Text;

namespace ExifLib
{
    public static class ExifReader
    {
        /// <summary>Not a JPEG, or no orientation tag: Orientation stays Undefined.</summary>
        public static JpegInfo ReadJpeg(Stream stream)
        {
            var info = new JpegInfo();
            byte[] b;
            using (var ms = new MemoryStream())
            {
                stream.CopyTo(ms);
                b = ms.ToArray();
            }
            if (b.Length < 4 || b[0] != 0xFF || b[1] != 0xD8)
                return info;
            int p = 2;
            // Segments: FF marker, 2-byte big-endian length (counting itself); scan data starts at FFDA.
            while (p + 4 <= b.Length && b[p] == 0xFF && b[p + 1] != 0xDA && b[p + 1] != 0xD9)
            {
                int length = b[p + 2] << 8 | b[p + 3];
                int end = System.Math.Min(p + 2 + length, b.Length);
                if (b[p + 1] == 0xE1 && p + 10 <= end && Encoding.ASCII.GetString(b, p + 4, 4) == "Exif")
                {
                    info.Orientation = ReadOrientation(b, p + 10, end);
                    break;
                }
                p += 2 + length;
            }
            return info;
        }

        // The TIFF header at t gives the byte order and IFD0's offset; tag 0x0112 holds the orientation.
        static ExifOrientation ReadOrientation(byte[] b, int t, int end)
        {
            if (t + 8 > end)
                return ExifOrientation.Undefined;
            bool little = b[t] == (byte)'I';
            int U16(int o) => little ? b[o] | b[o + 1] << 8 : b[o] << 8 | b[o + 1];
            long U32(int o) => little ? (uint)(U16(o) | U16(o + 2) << 16) : (uint)(U16(o) << 16 | U16(o + 2));
            long ifd = t + U32(t + 4);
            if (ifd + 2 > end)
                return ExifOrientation.Undefined;
            int count = U16((int)ifd);
            for (int i = 0; i < count; i++)
            {
                int entry = (int)ifd + 2 + 12 * i;
                if (entry + 12 > end)
                    break;
                if (U16(entry) == 0x0112)
                    return (ExifOrientation)U16(entry + 8);
            }
            return ExifOrientation.Undefined;
        }
    }
}

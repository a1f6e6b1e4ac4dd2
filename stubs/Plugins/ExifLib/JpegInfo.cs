// Stand-in for ExifLib: what was read from a JPEG's EXIF data.
namespace ExifLib
{
    public class JpegInfo
    {
        public ExifOrientation Orientation { get; set; }
    }
}

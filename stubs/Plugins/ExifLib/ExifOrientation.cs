// Stand-in for ExifLib: the EXIF orientation tag's values (0 when the photo has none).
namespace ExifLib
{
    public enum ExifOrientation
    {
        Undefined = 0,
        TopLeft = 1,
        TopRight = 2,
        BottomRight = 3,
        BottomLeft = 4,
        LeftTop = 5,
        RightTop = 6,
        RightBottom = 7,
        LeftBottom = 8
    }
}

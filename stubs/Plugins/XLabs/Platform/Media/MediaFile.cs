// Stand-in for XLabs.Platform: a picked photo.
using System;
using System.IO;
using ExifLib;

namespace XLabs.Platform.Services.Media
{
    public class MediaFile
    {
        readonly Func<Stream> streamGetter;
        JpegInfo exif;

        public MediaFile(Func<Stream> streamGetter)
        {
            this.streamGetter = streamGetter;
        }

        /// <summary>A new stream over the photo's bytes on each read.</summary>
        public Stream Source
        {
            get { return streamGetter(); }
        }

        /// <summary>The photo's EXIF data, read once from its bytes.</summary>
        public JpegInfo Exif
        {
            get
            {
                if (exif == null)
                    using (var stream = Source)
                        exif = ExifReader.ReadJpeg(stream);
                return exif;
            }
        }
    }
}

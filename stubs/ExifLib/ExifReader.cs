// Stand-in for ExifLib (ExifReader, ExifTags, ExifLibException): the EXIF tags of a JPEG, read through MetadataExtractor.
using System;
using System.IO;
using System.Linq;
using MetadataExtractor;
using MetadataExtractor.Formats.Exif;

namespace ExifLib
{
    // Values are the EXIF tag numbers.
    public enum ExifTags : ushort
    {
        Orientation = 0x0112,
    }

    public class ExifLibException : Exception
    {
        public ExifLibException(string message) : base(message)
        {
        }

        public ExifLibException(string message, Exception inner) : base(message, inner)
        {
        }
    }

    // Only JPEG data is read; anything else, or a JPEG without EXIF, throws ExifLibException from the constructor.
    // The stream is read but left open: its owner disposes it.
    public class ExifReader : IDisposable
    {
        ExifIfd0Directory _ifd0;

        public ExifReader(Stream stream)
        {
            int first = stream.ReadByte();
            int second = stream.ReadByte();
            if (first != 0xFF || second != 0xD8)
            {
                throw new ExifLibException("File is not a valid JPEG");
            }
            stream.Seek(-2, SeekOrigin.Current);

            try
            {
                _ifd0 = ImageMetadataReader.ReadMetadata(stream).OfType<ExifIfd0Directory>().FirstOrDefault();
            }
            catch (ImageProcessingException e)
            {
                throw new ExifLibException("Unable to read EXIF content", e);
            }
            if (_ifd0 == null)
            {
                throw new ExifLibException("Unable to locate EXIF content");
            }
        }

        // False when the image does not carry the tag.
        public bool GetTagValue<T>(ExifTags tag, out T result)
        {
            result = default(T);
            object value = _ifd0.GetObject((int)tag);
            if (value == null)
            {
                return false;
            }
            if (value is Array array)
            {
                if (array.Length == 0)
                {
                    return false;
                }
                value = array.GetValue(0);
            }
            result = (T)Convert.ChangeType(value, typeof(T));
            return true;
        }

        public void Dispose()
        {
            _ifd0 = null;
        }
    }
}

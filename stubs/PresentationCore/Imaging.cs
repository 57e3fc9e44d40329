// Stand-in for WPF imaging (assembly PresentationCore: System.Windows.Media.ImageSource and the
// System.Windows.Media.Imaging classes below), which does not run under Mono. It has only the members
// the back end calls and hands on to System.Drawing (libgdiplus) to decode, scale and write JPEG.
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace System.Windows.Media
{
    public abstract class ImageSource
    {
        /// <summary>
        /// The stand-in's images never change once made, so there is nothing to freeze.
        /// </summary>
        public void Freeze()
        {
        }
    }
}

namespace System.Windows.Media.Imaging
{
    public enum BitmapCacheOption
    {
        OnLoad
    }

    public abstract class BitmapSource : ImageSource
    {
        private Bitmap _bitmap;

        /// <summary>
        /// The pixels, decoded when they are first used.
        /// </summary>
        internal Bitmap Bitmap
        {
            get
            {
                if (_bitmap == null)
                {
                    Load();
                }
                return _bitmap;
            }
        }

        internal void Load()
        {
            _bitmap = Decode();
        }

        internal abstract Bitmap Decode();
    }

    public class BitmapImage : BitmapSource
    {
        public BitmapImage()
        {
        }

        public BitmapImage(Uri uriSource)
        {
            UriSource = uriSource;
        }

        public Uri UriSource { get; set; }
        public Stream StreamSource { get; set; }
        public int DecodePixelWidth { get; set; }
        public BitmapCacheOption CacheOption { get; set; }

        public void BeginInit()
        {
        }

        /// <summary>
        /// Reads the whole image now, as BitmapCacheOption.OnLoad does.
        /// </summary>
        public void EndInit()
        {
            Load();
        }

        /// <summary>
        /// A DecodePixelWidth scales the image to that width and keeps its aspect ratio.
        /// </summary>
        internal override Bitmap Decode()
        {
            Stream stream = StreamSource ?? new MemoryStream(File.ReadAllBytes(UriSource.LocalPath));
            using (Bitmap image = new Bitmap(stream))
            {
                int width = DecodePixelWidth > 0 ? DecodePixelWidth : image.Width;
                return new Bitmap(image, width, Math.Max(1, image.Height * width / image.Width));
            }
        }
    }

    public sealed class BitmapFrame : BitmapSource
    {
        private BitmapSource _source;

        public static BitmapFrame Create(BitmapSource source)
        {
            return new BitmapFrame { _source = source };
        }

        internal override Bitmap Decode()
        {
            return _source.Bitmap;
        }
    }

    public abstract class BitmapEncoder
    {
        private List<BitmapFrame> _frames = new List<BitmapFrame>();

        public IList<BitmapFrame> Frames
        {
            get { return _frames; }
        }

        internal abstract ImageFormat Format { get; }

        public void Save(Stream stream)
        {
            _frames[0].Bitmap.Save(stream, Format);
        }
    }

    public sealed class JpegBitmapEncoder : BitmapEncoder
    {
        internal override ImageFormat Format
        {
            get { return ImageFormat.Jpeg; }
        }
    }
}

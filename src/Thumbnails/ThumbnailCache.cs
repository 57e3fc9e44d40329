using System;
using System.IO;
using System.Windows.Media.Imaging;

using FENROZA.Common.Utility;

namespace FENROZA.BackEnd.Thumbnails
{
    /// <summary>
    /// Makes thumbnails of media files.
    /// </summary>
    public class ThumbnailCache
    {
        /// <summary>
        /// The image in the file, scaled to width pixels wide, or null when the file holds no image
        /// that can be read. This cache makes no icons, so a file with no image of its own gives
        /// null whatever thumbnailOnly says.
        /// </summary>
        public BitmapSource GetImage(string path, int width, bool thumbnailOnly)
        {
            try
            {
                BitmapImage image = new BitmapImage();
                image.BeginInit();
                image.StreamSource = new MemoryStream(File.ReadAllBytes(path));
                image.DecodePixelWidth = width;
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.EndInit();
                image.Freeze();
                return image;
            }
            catch (Exception ex)
            {
                LogFile.LogLine("ThumbnailCache", "No image in " + path + ": " + ex.Message);
                return null;
            }
        }
    }
}

using System;
using System.Collections.Specialized;
using System.IO;

namespace FENROZA.Common
{
    /// <summary>
    /// Folders and media extensions shared by the back end.
    /// </summary>
    public static class Common
    {
        /// <summary>
        /// The per-user data folder, which holds the media database, the thumbnails and the log.
        /// </summary>
        public static string UserDataPath
        {
            get
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Lanletra", "FusionMedia");
            }
        }

        /// <summary>
        /// The folder this library is installed in (not a shadow copy's).
        /// </summary>
        public static string AppDataPath
        {
            get
            {
                return Path.GetDirectoryName(new Uri(typeof(Common).Assembly.CodeBase).LocalPath);
            }
        }

        public static StringCollection GetMusicExtensions()
        {
            return Extensions(".mp3", ".wma", ".wav", ".m4a", ".aac", ".flac", ".ogg", ".mid");
        }

        public static StringCollection GetPhotoExtensions()
        {
            return Extensions(".jpg", ".jpeg", ".png", ".gif", ".bmp", ".tif", ".tiff");
        }

        public static StringCollection GetVideoExtensions()
        {
            return Extensions(".wmv", ".avi", ".mp4", ".m4v", ".mov", ".mpg", ".mpeg", ".mkv");
        }

        private static StringCollection Extensions(params string[] extensions)
        {
            StringCollection collection = new StringCollection();
            collection.AddRange(extensions);
            return collection;
        }
    }
}

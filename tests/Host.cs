using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Packaging;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using FENROZA.BackEnd.FileCrawling;
using FENROZA.BackEnd.MediaDB;
using FENROZA.BackEnd.MediaDB.Util;
using FENROZA.Common.Utility.Mediator;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FENROZA.BackEnd.Tests
{
    /// <summary>
    /// Does the host program's part, as the WPF program that loads the library does: the pack: URI
    /// scheme is registered, the search index is pointed at a media folder, and the mediator's
    /// notifications are collected.
    /// </summary>
    internal static class Host
    {
        internal static readonly string MediaFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "media");
        internal static readonly string IndexedFolder = Path.Combine(MediaFolder, "indexed");
        internal static readonly ConcurrentQueue<Tuple<MediatorTopic, object>> Notifications = new ConcurrentQueue<Tuple<MediatorTopic, object>>();
        private static readonly AutoResetEvent PassEnded = new AutoResetEvent(false);

        static Host()
        {
            string packScheme = PackUriHelper.UriSchemePack;
            if (Directory.Exists(MediaFolder))
            {
                Directory.Delete(MediaFolder, true);
            }
            Directory.CreateDirectory(IndexedFolder);
            Environment.SetEnvironmentVariable("FUSIONMEDIA_INDEXED_FOLDERS", IndexedFolder);
            foreach (MediatorTopic topic in Enum.GetValues(typeof(MediatorTopic)))
            {
                Mediator.Instance.Register(topic, args => Notifications.Enqueue(Tuple.Create(topic, args)));
            }
            Mediator.Instance.Register(MediatorTopic.MessageViewerClear, args => PassEnded.Set());
            // Started away from xunit's synchronization context, which would wait for the worker to end.
            Task.Run(() => FileCrawler.Instance).Wait();
        }

        /// <summary>
        /// Does the host's part once, before the first test that calls it.
        /// </summary>
        internal static void Start()
        {
        }

        /// <summary>
        /// Signals the crawler and waits for the end of its pass, which Notifications then tell of.
        /// </summary>
        internal static bool Crawl(TimeSpan timeout)
        {
            Tuple<MediatorTopic, object> old;
            while (Notifications.TryDequeue(out old))
            {
            }
            FileCrawler.Instance.SignalFileCrawler();
            return PassEnded.WaitOne(timeout);
        }

        internal static ContentItem NewItem(string name, string fileType, string provider)
        {
            return DBHelpers.CreateContentItem(null, null, name, 10, "local", "", @"\media\" + name, MediaDbDAL.Instance.GetFileType(fileType).IdxFileTypes, MediaDbDAL.Instance.GetProvider(provider).IdxProviderNames);
        }

        internal static ContentItem AddItem(string name, string fileType, string provider, Action<ContentItem> setup = null)
        {
            ContentItem item = NewItem(name, fileType, provider);
            if (setup != null)
            {
                setup(item);
            }
            MediaDbDAL.Instance.AddContentItem(item);
            return item;
        }

        internal static string WriteImage(string path, int width, int height, ImageFormat format)
        {
            using (Bitmap bitmap = new Bitmap(width, height))
            {
                bitmap.Save(path, format);
            }
            return path;
        }

        /// <summary>
        /// An MP3 file with an ID3v1 tag in its last 128 bytes.
        /// </summary>
        internal static string WriteMp3(string path, string artist, string album)
        {
            byte[] data = new byte[628];
            Encoding.ASCII.GetBytes("TAG").CopyTo(data, 500);
            Encoding.ASCII.GetBytes(artist).CopyTo(data, 533);
            Encoding.ASCII.GetBytes(album).CopyTo(data, 563);
            File.WriteAllBytes(path, data);
            return path;
        }

        internal static int ImageWidth(string path)
        {
            using (Bitmap bitmap = new Bitmap(path))
            {
                return bitmap.Width;
            }
        }
    }
}

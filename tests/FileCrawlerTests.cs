/*
 * Drives the shared FileCrawler instance against the folders Host prepares: a full crawl pass over
 * the indexed folder, writing thumbnails, reading ID3v1 tags and classifying paths by extension.
 * Host.Crawl empties Notifications, signals the crawler and waits for the pass-end notification,
 * after which the tests read what was stored under the provider name FusionMediaCrawler. Because
 * the crawler is one instance, a thumbnail width set in one test stays in effect for later ones,
 * and the test that disposes it stops any further passes.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;

using FENROZA.BackEnd.FileCrawling;
using FENROZA.BackEnd.MediaDB;
using FENROZA.BackEnd.MediaDB.Util;
using FENROZA.Common.Utility.Mediator;
using Xunit;

namespace FENROZA.BackEnd.Tests
{
    public class FileCrawlerTests
    {
        private readonly MediaDbDAL _dal = MediaDbDAL.Instance;

        public FileCrawlerTests()
        {
            Host.Start();
        }

        private IList<ContentItem> Crawled()
        {
            // MediaSort.None leaves the database order unspecified, so the list is sorted by
            // display name here to make indexes 0, 1 and 2 stable as beach, song and sunset.
            return _dal.GetContentItems(d => d.ProviderName.Name == "FusionMediaCrawler", MediaSort.None).OrderBy(i => i.DisplayName).ToList();
        }

        [Fact]
        public void CrawlsTheIndexIntoTheDatabaseUntilDisposed()
        {
            FileCrawler crawler = FileCrawler.Instance;
            crawler.SetThumbnailWidth(100);
            crawler.SetThumbnailBuffer(2);
            string sunset = Host.WriteImage(Path.Combine(Host.IndexedFolder, "sunset.jpg"), 400, 300, ImageFormat.Jpeg);
            Host.WriteImage(Path.Combine(Host.IndexedFolder, "beach.png"), 200, 50, ImageFormat.Png);
            // A dot-prefixed file and an unknown extension are both written so the pass can be
            // seen to skip them; only beach, song and sunset come back.
            Host.WriteImage(Path.Combine(Host.IndexedFolder, ".hidden.jpg"), 20, 20, ImageFormat.Jpeg);
            File.WriteAllText(Path.Combine(Host.IndexedFolder, "notes.xyz"), "notes");
            Host.WriteMp3(Path.Combine(Host.IndexedFolder, "song.mp3"), "The Artist", "Best Album");

            Assert.True(Host.Crawl(TimeSpan.FromMinutes(2)));
            IList<ContentItem> items = Crawled();
            Assert.Equal(new[] { "beach", "song", "sunset" }, items.Select(i => i.DisplayName));
            // The pass must raise VisualizerSearchCompleted with a null argument exactly twice.
            Assert.Equal(2, Host.Notifications.Count(n => n.Item1 == MediatorTopic.VisualizerSearchCompleted && n.Item2 == null));
            Assert.Equal("The Artist", items[1].Artist);
            Assert.Equal("Best Album", items[1].Album);
            // The mp3 gets no thumbnail, while both images are scaled to the width of 100 set
            // above, whether they start 400 or 200 pixels wide.
            Assert.Null(items[1].LocalThumbnailPath);
            Assert.Equal(100, Host.ImageWidth(items[0].LocalThumbnailPath));
            Assert.Equal(100, Host.ImageWidth(items[2].LocalThumbnailPath));

            // After the source is deleted, the next pass removes its row and its thumbnail file;
            // the wait for the Tuple(false, true) notification lets that removal finish before the
            // checks.
            File.Delete(sunset);
            Assert.True(Host.Crawl(TimeSpan.FromMinutes(2)));
            Assert.True(SpinWait.SpinUntil(() => Host.Notifications.Any(n => Tuple.Create(false, true).Equals(n.Item2)), TimeSpan.FromSeconds(10)));
            Assert.Equal(new[] { "beach", "song" }, Crawled().Select(i => i.DisplayName));
            Assert.False(File.Exists(items[2].LocalThumbnailPath));

            // Once disposed, the crawler gives no pass-end signal, so the three-second wait times
            // out.
            crawler.Dispose();
            Assert.False(Host.Crawl(TimeSpan.FromSeconds(3)));
        }

        [Fact]
        public void WritesMissingAndStaleThumbnails()
        {
            FileCrawler crawler = FileCrawler.Instance;
            string photo = Host.WriteImage(Path.Combine(Host.MediaFolder, "portrait.png"), 300, 600, ImageFormat.Png);
            // Mono's File.SetLastWriteTime keeps whole microseconds only: a time it can copy exactly.
            File.SetLastWriteTime(photo, DateTime.Today);
            // The item is added to the database first so that it has an IdxContentItems value,
            // which names the thumbnail file.
            ContentItem item = DBHelpers.CreateContentItem(null, null, "portrait", 0, Host.MediaFolder, "", photo, _dal.GetFileType("Photo").IdxFileTypes, _dal.GetProvider("ThumbnailTest").IdxProviderNames);
            _dal.AddContentItem(item);
            List<ContentItem> items = new List<ContentItem> { item };

            crawler.SetThumbnailWidth(64);
            // With no thumbnail yet, one is written to <ThumbnailPath>/<IdxContentItems>.jpeg at
            // the current width of 64.
            crawler.ProcessThumbnails(items);
            Assert.Equal(Path.Combine(FileCrawler.ThumbnailPath, item.IdxContentItems + ".jpeg"), item.LocalThumbnailPath);
            Assert.Equal(64, Host.ImageWidth(item.LocalThumbnailPath));

            // Narrowing the width alone does not rewrite an existing thumbnail while its source
            // keeps the same write time, so it stays 64 wide.
            crawler.SetThumbnailWidth(32);
            crawler.ProcessThumbnails(items);
            Assert.Equal(64, Host.ImageWidth(item.LocalThumbnailPath));

            // Moving the source's write time one minute later makes the thumbnail stale, so it is
            // rewritten at the width of 32 and its path is saved to the stored row.
            File.SetLastWriteTime(photo, DateTime.Today.AddMinutes(1));
            crawler.ProcessThumbnails(items);
            Assert.Equal(32, Host.ImageWidth(item.LocalThumbnailPath));
            Assert.Equal(item.LocalThumbnailPath, _dal.GetContentItems(d => d.DisplayName == "portrait").Single().LocalThumbnailPath);
        }

        [Fact]
        public void ReadsId3v1Tags()
        {
            string tagged = Host.WriteMp3(Path.Combine(Host.MediaFolder, "tagged.mp3"), "Band", "Album");
            string untagged = Path.Combine(Host.MediaFolder, "untagged.mp3");
            // 300 zero bytes are long enough for a tag but lack the TAG marker, so reading fails.
            File.WriteAllBytes(untagged, new byte[300]);
            string tiny = Path.Combine(Host.MediaFolder, "tiny.mp3");
            // 100 bytes are shorter than the 128-byte tag; on this and the failure above, artist
            // and album keep their "none" values.
            File.WriteAllBytes(tiny, new byte[100]);
            string artist = "none", album = "none";

            Assert.False(FileCrawler.Instance.ReadMP3Tag(untagged, ref artist, ref album));
            Assert.False(FileCrawler.Instance.ReadMP3Tag(tiny, ref artist, ref album));
            Assert.Equal("none", artist);
            // WriteMp3 puts TAG at offset 500 of a 628-byte file (the last 128 bytes), the artist
            // at 533 and the album at 563.
            Assert.True(FileCrawler.Instance.ReadMP3Tag(tagged, ref artist, ref album));
            Assert.Equal("Band", artist);
            Assert.Equal("Album", album);
        }

        [Fact]
        public void TellsTheFileKindByExtensionOutsideTheExcludedFolders()
        {
            FileCrawler crawler = FileCrawler.Instance;
            long none = _dal.GetFileType("None").IdxFileTypes;
            long photo = _dal.GetFileType("Photo").IdxFileTypes;
            // The extension is matched regardless of case, so .MP3 counts as Music.
            Assert.Equal(_dal.GetFileType("Music").IdxFileTypes, crawler.GetFileKindFromFileName("/srv/media/song.MP3", false));
            Assert.Equal(photo, crawler.GetFileKindFromFileName("/srv/media/beach.jpeg", false));
            Assert.Equal(_dal.GetFileType("Video").IdxFileTypes, crawler.GetFileKindFromFileName("/srv/media/clip.mp4", false));
            Assert.Equal(none, crawler.GetFileKindFromFileName("/srv/media/notes.xyz", false));

            // A path under the temp folder or the local application data folder is classified as
            // None, unless the second argument is true, which lets the temp path through as Photo.
            string inTemp = Path.Combine(Path.GetTempPath(), "sub", "beach.jpg");
            Assert.Equal(none, crawler.GetFileKindFromFileName(inTemp, false));
            Assert.Equal(photo, crawler.GetFileKindFromFileName(inTemp, true));
            Assert.Equal(none, crawler.GetFileKindFromFileName(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "beach.jpg"), false));
        }
    }
}

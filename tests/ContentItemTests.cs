/*
 * Checks how ContentItem presents rows read back from the database: kind, key and default
 * thumbnail per file type, real and failed thumbnails, the social bitmap, the font size for social
 * text and extended properties rebuilt from stored XML. Each test adds rows through Host.AddItem
 * under its own provider name and reads them back by display name. Calling Host.Start in the
 * constructor makes the shared setup run once before any test queries the database.
 */
using System;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Media.Imaging;
using System.Xml.Serialization;

using FENROZA.BackEnd.FileCrawling;
using FENROZA.BackEnd.MediaDB;
using FENROZA.Common.Utility;
using Xunit;

namespace FENROZA.BackEnd.Tests
{
    public class ContentItemTests
    {
        public ContentItemTests()
        {
            Host.Start();
        }

        /// <summary>
        /// Single throws when the name matches no row or more than one, so display names must be
        /// unique across every test sharing the database.
        /// </summary>
        private static ContentItem Read(string name)
        {
            return MediaDbDAL.Instance.GetContentItems(d => d.DisplayName == name).Single();
        }

        [Fact]
        public void PresentsItemsByKind()
        {
            string thumbnail = Host.WriteImage(Path.Combine(Host.MediaFolder, "pres-photo.jpeg"), 40, 30, ImageFormat.Jpeg);
            // A file with a jpeg extension but text content, used to check that a thumbnail that
            // cannot be decoded yields a null Thumbnail rather than an exception.
            string broken = Path.Combine(Host.MediaFolder, "pres-broken.jpeg");
            File.WriteAllText(broken, "not a jpeg");
            Host.AddItem("pres song", "Music", "PresentationTest");
            Host.AddItem("pres tune", "Music", "PresentationTest");
            Host.AddItem("pres photo", "Photo", "PresentationTest", i => i.LocalThumbnailPath = thumbnail);
            Host.AddItem("pres picture", "Photo", "PresentationTest");
            Host.AddItem("pres broken", "Photo", "PresentationTest", i => i.LocalThumbnailPath = broken);
            Host.AddItem("pres task", "Task", "PresentationTest");
            ContentItem song = Read("pres song"), tune = Read("pres tune"), photo = Read("pres photo"), picture = Read("pres picture"), task = Read("pres task");

            Assert.Equal(FileKind.Music, song.FileKind);
            Assert.Equal("My Music", song.FileKey);
            Assert.Equal("Resources/MusicFileThumbnail.png", song.DefaultThumbnailPath);
            Assert.Equal(FileKind.Photo, photo.FileKind);
            Assert.Equal("My Photos", photo.FileKey);
            Assert.Equal(FileKind.Task, task.FileKind);
            Assert.Equal("", task.FileKey);
            Assert.Equal("Resources/AppLogo.png", task.DefaultThumbnailPath);
            Assert.Equal("pres song", song.ToString());

            // An item with its own thumbnail file gets a BitmapImage loaded from that file's URI.
            Assert.Equal(new Uri(thumbnail), ((BitmapImage)photo.Thumbnail).UriSource);
            // Items of the same kind with no thumbnail of their own share one default image
            // instance, while a Photo gets a different one from Music.
            Assert.Same(song.Thumbnail, tune.Thumbnail);
            Assert.NotSame(song.Thumbnail, picture.Thumbnail);
            Assert.Null(Read("pres broken").Thumbnail);

            // GetSocialBitmap looks for <ThumbnailPath>/<IdxContentItems>.jpeg, so copying the
            // 40-pixel-wide image there gives the song a 40-wide bitmap while tune, with no such
            // file, gets null.
            Directory.CreateDirectory(FileCrawler.ThumbnailPath);
            File.Copy(thumbnail, Path.Combine(FileCrawler.ThumbnailPath, song.IdxContentItems + ".jpeg"), true);
            using (System.Drawing.Bitmap social = song.GetSocialBitmap())
            {
                Assert.Equal(40, social.Width);
            }
            Assert.Null(tune.GetSocialBitmap());

            // A second read of the same row counts as equal, and a different row does not.
            Assert.True(song.IsEqual(Read("pres song")));
            Assert.False(song.IsEqual(tune));
        }

        [Fact]
        public void SizesSocialTextByItsLength()
        {
            // The size steps down with the name's length: 139 characters give 18, 140 give 16, and
            // 256 give 14.
            Assert.Equal(18, new ContentItem { DisplayName = new string('a', 139) }.ThumbnailSocialFontSize);
            Assert.Equal(16, new ContentItem { DisplayName = new string('a', 140) }.ThumbnailSocialFontSize);
            Assert.Equal(14, new ContentItem { DisplayName = new string('a', 256) }.ThumbnailSocialFontSize);
        }

        [Fact]
        public void ReadsExtendedPropertiesBackFromTheirXml()
        {
            // The values are serialized with XmlSerializer just as a stored
            // ExtendedPropertiesStore would be, including a semicolon inside a value.
            SerializableDictionary<string, object> properties = new SerializableDictionary<string, object> { { "SYSTEM.MUSIC.GENRE", "Jazz" }, { "SYSTEM.KEYWORDS", "live;" } };
            StringBuilder xml = new StringBuilder();
            new XmlSerializer(typeof(SerializableDictionary<string, object>)).Serialize(new StringWriter(xml), properties);
            Host.AddItem("ext song", "Music", "ExtendedTest", i => i.ExtendedPropertiesStore = xml.ToString());
            // Truncated XML must read back as an empty dictionary, not throw.
            Host.AddItem("ext broken", "Music", "ExtendedTest", i => i.ExtendedPropertiesStore = "<dictionary><item>");

            SerializableDictionary<string, object> read = Read("ext song").ExtendedProperties;
            Assert.Equal(2, read.Count);
            Assert.Equal("Jazz", read["SYSTEM.MUSIC.GENRE"]);
            Assert.Equal("live;", read["SYSTEM.KEYWORDS"]);
            Assert.Empty(Read("ext broken").ExtendedProperties);
        }
    }
}

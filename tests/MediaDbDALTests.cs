/*
 * Exercises MediaDbDAL, the singleton data layer over a SQL Server Compact database at
 * MediaDbDAL.DBPath: adding and removing content items, the search overloads, find-or-create of
 * file types and providers, favorites, group names and entries, aliases, social groups, upload
 * entries and SQL literal encoding. All tests share one database for the whole run, so each marks
 * its rows with its own provider name or a distinctive word such as qzx and filters on it rather
 * than expecting empty tables. Tests that add aliases remove them at the end so later searches and
 * owner displays are not affected.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.IO;
using System.Linq;

using FENROZA.BackEnd.MediaDB;
using Xunit;

namespace FENROZA.BackEnd.Tests
{
    public class MediaDbDALTests
    {
        private readonly MediaDbDAL _dal = MediaDbDAL.Instance;

        public MediaDbDALTests()
        {
            Host.Start();
        }

        /// <summary>
        /// Keeps the query's order, so assertions on the array also check the sort.
        /// </summary>
        private static string[] Names(IEnumerable<ContentItem> items)
        {
            return items.Select(i => i.DisplayName).ToArray();
        }

        /// <summary>
        /// Treats items with the same Owner as equal, so GetOwnersAsContentItems can be checked to
        /// return one item per owner.
        /// </summary>
        private class OwnerComparer : IEqualityComparer<ContentItem>
        {
            public bool Equals(ContentItem x, ContentItem y)
            {
                return x.Owner == y.Owner;
            }

            public int GetHashCode(ContentItem item)
            {
                return item.Owner.GetHashCode();
            }
        }

        [Fact]
        public void CreatesTheDatabaseOnFirstUse()
        {
            // The first query creates the database file if it is missing.
            Assert.NotNull(_dal.GetContentItems());
            Assert.True(File.Exists(MediaDbDAL.DBPath));
        }

        [Fact]
        public void AddsItemsAndRemovesThemWithTheirThumbnails()
        {
            string thumbnail = Path.Combine(Host.MediaFolder, "add-two.jpeg");
            File.WriteAllText(thumbnail, "jpeg");
            List<ContentItem> batch = new List<ContentItem> { Host.NewItem("add one", "Music", "AddTest"), Host.NewItem("add two", "Photo", "AddTest"), Host.NewItem("add three", "Photo", "AddTest") };
            // Only the second item has a thumbnail file, so its removal can be checked to delete
            // that file.
            batch[1].LocalThumbnailPath = thumbnail;
            _dal.AddContentItems(batch);
            ContentItem four = Host.NewItem("add four", "Video", "AddTest");
            Assert.True(_dal.AddContentItem(four));

            foreach (ContentItem item in batch.Concat(new[] { four }))
            {
                // Adding assigns each item its IdxContentItems, so every item, batch or single,
                // can be read back by that key.
                Assert.Equal(item.DisplayName, _dal.GetContentItems(d => d.IdxContentItems == item.IdxContentItems).Single().DisplayName);
            }
            Assert.True(_dal.RemoveContentItem(batch[0]));
            // A second removal of the same item finds nothing and returns false.
            Assert.False(_dal.RemoveContentItem(batch[0]));
            _dal.RemoveContentItems(new List<ContentItem> { batch[1], four });
            Assert.False(File.Exists(thumbnail));
            Assert.Equal(new[] { "add three" }, Names(_dal.GetContentItems(d => d.ProviderName.Name == "AddTest")));

            ContentItem path = Host.NewItem(@"C:\users\caf\u00e9", "Photo", "AddTest");
            path.Owner = "Somebody";
            // Sharing the URL of an existing item does not stop the add.
            path.Url = batch[2].Url;
            Assert.True(_dal.AddContentItem(path));
            ContentItem read = _dal.GetContentItems(d => d.IdxContentItems == path.IdxContentItems).Single();
            Assert.Equal(@"C:\users\café", read.DisplayName);
            Assert.Equal("Somebody", read.Owner);
        }

        [Fact]
        public void FindsItemsInEachForm()
        {
            DateTime now = DateTime.Now;
            // The modified times are one day apart, oldest first, so each sorted query has a known
            // order; qzx appears in a name, an artist, an album and a tag, in mixed case.
            Host.AddItem("qzx photo", "Photo", "SearchTest", i => i.ModifiedTime = now.AddDays(-5));
            Host.AddItem("music one", "Music", "SearchTest", i => { i.Artist = "QZX band"; i.ModifiedTime = now.AddDays(-4); });
            Host.AddItem("music two", "Music", "SearchTest", i => { i.Album = "Qzx hits"; i.ModifiedTime = now.AddDays(-3); });
            Host.AddItem("on a stick", "Photo", "RemovableDeviceCrawler", i => { i.Tags = "qzx;"; i.ModifiedTime = now.AddDays(-2); });
            Host.AddItem("qzx site", "Web", "Twitter", i => i.ModifiedTime = now.AddDays(-1));

            // The term matches regardless of case across display name, artist, album and tags, and
            // in every provider.
            Assert.Equal(new[] { "qzx photo", "music one", "music two", "on a stick", "qzx site" }, Names(_dal.GetContentItems("qZx")));
            // An empty term returns the same number of rows as no filter at all.
            Assert.Equal(_dal.GetContentItems().Count, _dal.GetContentItems("").Count);
            // Newest first with a limit of 1 gives music two, the latest SearchTest item.
            Assert.Equal(new[] { "music two" }, Names(_dal.GetContentItems(d => d.ProviderName.Name == "SearchTest", MediaSort.ModifiedDateDesc, 1)));
            // The location names select by source: LocalMusic gives the Music items, Removable the
            // RemovableDeviceCrawler item, and Online or Twitter the Twitter item.
            Assert.Equal(new[] { "music one", "music two" }, Names(_dal.GetContentItems("qzx", "LocalMusic", null, int.MaxValue, MediaSort.ModifiedDateAsc)));
            Assert.Equal(new[] { "music two" }, Names(_dal.GetContentItems("qzx", "LocalMusic", null, 1, MediaSort.ModifiedDateDesc)));
            Assert.Equal(new[] { "on a stick" }, Names(_dal.GetContentItems("qzx", "Removable", null, int.MaxValue, MediaSort.None)));
            Assert.Equal(new[] { "qzx site" }, Names(_dal.GetContentItems("qzx", "Online", null, int.MaxValue, MediaSort.None)));
            Assert.Equal(new[] { "qzx site" }, Names(_dal.GetContentItems("qzx", "Twitter", null, int.MaxValue, MediaSort.None)));
            // The predicate keeps only Photo rows from any provider, here ordered oldest first.
            Assert.Equal(new[] { "qzx photo", "on a stick" }, Names(_dal.GetContentItems("qzx", d => d.FileType.Name == "Photo", int.MaxValue, MediaSort.ModifiedDateAsc)));
        }

        [Fact]
        public void SearchFindsTheOwnersOfMatchingAliasesToo()
        {
            Host.AddItem("ybob alone", "Photo", "AliasSearchTest");
            Host.AddItem("yrobert alone", "Photo", "AliasSearchTest");
            Assert.Equal(new[] { "ybob alone" }, Names(_dal.GetContentItems("ybob", null, int.MaxValue, MediaSort.None)));

            // Once the alias Ybobby matches the term, the search also finds items matching its
            // owner Yrobert, here through the display name.
            _dal.AddAlias("Ybobby", "Yrobert", null);
            Assert.Equal(new[] { "ybob alone", "yrobert alone" }, Names(_dal.GetContentItems("ybob", null, int.MaxValue, MediaSort.None)));
            // Removing the alias keeps it from widening searches in other tests.
            _dal.RemoveAlias(_dal.GetAlises().Single(a => a.Alias == "Ybobby"));
        }

        [Fact]
        public void FindsAnItemByItsMediaId()
        {
            // The row is inserted through a separate data context so its MediaID can be set before
            // the first submit.
            using (MediaDBDataContext db = new MediaDBDataContext(new SqlCeConnection("Data Source=" + MediaDbDAL.DBPath)))
            {
                ContentItem tweet = Host.NewItem("a tweet", "Social", "Twitter");
                tweet.MediaID = "tweet-42";
                db.ContentItems.InsertOnSubmit(tweet);
                db.SubmitChanges();
            }

            ContentItem found = _dal.GetContentItemFromMediaId("tweet-42");
            Assert.Equal("a tweet", found.DisplayName);
            Assert.Equal("Twitter", found.ProviderName.Name);
            // An unknown media id returns null rather than throwing.
            Assert.Null(_dal.GetContentItemFromMediaId("tweet-43"));
        }

        [Fact]
        public void CreatesMissingFileTypesAndProviders()
        {
            // An unknown name is inserted and given a positive id; later lookups match it
            // regardless of case, and a lookup by id returns the name as first given.
            FileType type = _dal.GetFileType("New kind");
            Assert.True(type.IdxFileTypes > 0);
            Assert.Equal(type.IdxFileTypes, _dal.GetFileType("New kind").IdxFileTypes);
            Assert.Equal(type.IdxFileTypes, _dal.GetFileType("NEW KIND").IdxFileTypes);
            Assert.Equal("New kind", _dal.GetFileType(type.IdxFileTypes).Name);
            Assert.NotEqual(type.IdxFileTypes, _dal.GetFileType("Other kind").IdxFileTypes);

            ProviderName provider = _dal.GetProvider("New provider");
            Assert.True(provider.IdxProviderNames > 0);
            Assert.Equal(provider.IdxProviderNames, _dal.GetProvider("New provider").IdxProviderNames);
        }

        [Fact]
        public void FavoritesComeFirst()
        {
            ContentItem older = Host.AddItem("fav older", "Photo", "FavoriteTest", i => i.ModifiedTime = DateTime.Now.AddDays(-2));
            Host.AddItem("fav newer", "Photo", "FavoriteTest", i => i.ModifiedTime = DateTime.Now.AddDays(-1));
            // Without favorites the order is newest first; marking the older item as a favorite
            // moves it ahead.
            Assert.Equal(new[] { "fav newer", "fav older" }, Names(_dal.GetContentItems(d => d.ProviderName.Name == "FavoriteTest", MediaSort.FavoritesThenNewMedia)));

            _dal.SetIsFavorite(older, true);
            Assert.Equal(new[] { "fav older", "fav newer" }, Names(_dal.GetContentItems(d => d.ProviderName.Name == "FavoriteTest", MediaSort.FavoritesThenNewMedia)));
        }

        [Fact]
        public void UpdatesThumbnailPaths()
        {
            List<ContentItem> items = new List<ContentItem> { Host.AddItem("thumb one", "Photo", "ThumbPathTest"), Host.AddItem("thumb two", "Photo", "ThumbPathTest") };
            items[0].LocalThumbnailPath = "/thumbs/1.jpeg";
            items[1].LocalThumbnailPath = "/thumbs/2.jpeg";
            // The thumbnail paths set on the in-memory items are written to their stored rows.
            _dal.UpdateThumbnails(items);
            Assert.Equal(new[] { "/thumbs/1.jpeg", "/thumbs/2.jpeg" }, _dal.GetContentItems(d => d.ProviderName.Name == "ThumbPathTest").Select(i => i.LocalThumbnailPath));
        }

        [Fact]
        public void KeepsGroupNames()
        {
            // Asking again for an existing name returns the same row instead of inserting a
            // duplicate.
            GroupName family = _dal.GetGroupNameOrInsert("Family");
            Assert.True(family.IdxGroupNames > 0);
            Assert.Equal(family.IdxGroupNames, _dal.GetGroupNameOrInsert("Family").IdxGroupNames);
            _dal.GetGroupNameOrInsert("Friends");
            Assert.Equal(family.IdxGroupNames, _dal.GetGroupName("Family").IdxGroupNames);
            // Subset allows group names left by other tests.
            Assert.Subset(new HashSet<string>(_dal.GetGroupNames().Select(g => g.GroupName1)), new HashSet<string> { "Family", "Friends" });

            Assert.True(_dal.RemoveGroupName(family));
            Assert.Null(_dal.GetGroupName("Family"));
        }

        [Fact]
        public void KeepsGroupEntries()
        {
            // Entries come back in the order they were added; clearing a group with no entries
            // returns false.
            long group = _dal.GetGroupNameOrInsert("Neighbours").IdxGroupNames;
            _dal.AddGroupEntry(group, "ann");
            _dal.AddGroupEntry(group, "bob");
            Assert.Equal(new[] { "ann", "bob" }, _dal.GetGroupEntries(group).Select(e => e.Owner));

            Assert.True(_dal.RemoveGroupEntries(group));
            Assert.Empty(_dal.GetGroupEntries(group));
            Assert.False(_dal.RemoveGroupEntries(group));
        }

        [Fact]
        public void ShowsOwnersByTheirAliases()
        {
            Host.AddItem("owned one", "Photo", "OwnerTest");
            Host.AddItem("owned two", "Photo", "OwnerTest");
            // The items added above are owned by the current user, so the alias is shown as their
            // DisplayOwner until it is removed.
            _dal.AddAlias("Me myself", Environment.UserName, "me.png");
            Aliase alias = _dal.GetAlises().Single(a => a.Alias == "Me myself");
            Assert.Equal(Environment.UserName, alias.Owner);
            Assert.Equal("me.png", alias.LocalThumbnailPath);
            Assert.Equal("Me myself", _dal.GetContentItems(d => d.DisplayName == "owned one").Single().DisplayOwner);
            Assert.Subset(new HashSet<string>(_dal.GetOwnersAndAliases()), new HashSet<string> { Environment.UserName, "Me myself" });
            IList<ContentItem> owners = _dal.GetOwnersAsContentItems(new OwnerComparer());
            Assert.Single(owners, o => o.Owner == Environment.UserName);

            Assert.True(_dal.RemoveAlias(alias));
            Assert.Equal(Environment.UserName, _dal.GetContentItems(d => d.DisplayName == "owned one").Single().DisplayOwner);
        }

        [Fact]
        public void ListsSocialGroupsFromExtraInfo()
        {
            // Groups come from [group=...] tags in ExtraInfo, and Location decides which network
            // an item counts for; a name repeated across items is listed once, and a tag with a
            // second = is left out.
            Host.AddItem("tweet one", "Social", "Twitter", i => { i.Location = "twitter"; i.ExtraInfo = "[group=Family]"; });
            Host.AddItem("tweet two", "Social", "Twitter", i => { i.Location = "twitter"; i.ExtraInfo = "[group=Friends] [group=Family]"; });
            Host.AddItem("post one", "Social", "Facebook", i => { i.Location = "facebook"; i.ExtraInfo = "[group=Work]"; });
            Host.AddItem("post two", "Social", "Facebook", i => { i.Location = "facebook"; i.ExtraInfo = "[group=a=b]"; });

            Assert.Equal(new[] { "Family", "Friends" }, _dal.GetGroups(SocialGroup.Twitter));
            Assert.Equal(new[] { "Work" }, _dal.GetGroups(SocialGroup.Facebook));
            Assert.Equal(new[] { "Family", "Friends", "Work" }, _dal.GetGroups(SocialGroup.All));
        }

        [Fact]
        public void TracksUploadEntries()
        {
            // Two pending entries are added so that changing the status of one can be seen not to
            // affect the other.
            UploadEntry first = new UploadEntry { StatusType = eUploadStatusType.ePending };
            UploadEntry second = new UploadEntry { StatusType = eUploadStatusType.ePending };
            _dal.AddUploadEntry(first);
            _dal.AddUploadEntry(second);
            Assert.Equal(new[] { first.IdxUploadEntries, second.IdxUploadEntries }, _dal.GetUploadEntries(u => u.StatusType == eUploadStatusType.ePending).Select(u => u.IdxUploadEntries));

            // The new status is set on the passed object as well as in the database.
            _dal.UpdateUploadEntryStatus(first, eUploadStatusType.eComplete);
            Assert.Equal(eUploadStatusType.eComplete, first.StatusType);
            Assert.Equal(first.IdxUploadEntries, _dal.GetUploadEntries(u => u.StatusType == eUploadStatusType.eComplete).Single().IdxUploadEntries);

            Assert.True(_dal.RemoveUploadEntry(first));
            Assert.False(_dal.RemoveUploadEntry(first));
            // Only the second entry remains once the first has been removed.
            Assert.Equal(new[] { second.IdxUploadEntries }, _dal.GetUploadEntries(u => true).Select(u => u.IdxUploadEntries));
        }

        [Fact]
        public void EncodesSqlLiterals()
        {
            // The text is wrapped in single quotes with embedded quotes doubled, and an empty or
            // null string becomes NULL.
            Assert.Equal("'O''Neil'", MediaDbDAL.sqlEncode("O'Neil"));
            Assert.Equal("NULL", MediaDbDAL.sqlEncode(""));
            Assert.Equal("NULL", MediaDbDAL.sqlEncode(null));
        }
    }
}

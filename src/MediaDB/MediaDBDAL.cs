/*
 * Data access layer for a SQL Server Compact media catalogue, used through one lazily created
 * shared instance. On first use the constructor creates the database file from a SQL script if it
 * is missing, then opens one connection that every later call shares. Reads build a short-lived
 * LINQ to SQL data context on that connection, eagerly load each item's file type and provider,
 * and return detached lists. Most single-item writes on content items go through parameterised SQL
 * commands on the same connection; groups, aliases and upload entries are written through a data
 * context. A single lock serialises all of this work.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.Linq;
using System.Data.SqlServerCe;
using System.Reflection;
using System.Text.RegularExpressions;
using System.IO;
using System.Diagnostics;
using System.Globalization;

using FENROZA.BackEnd.MediaDB.Util;

namespace FENROZA.BackEnd.MediaDB
{
    /// <summary>
    /// Every instance member works against the shared _connection field, so callers must go through
    /// Instance and never hold a data context across calls.
    /// </summary>
    public class MediaDbDAL
    {
        /// <summary>
        /// The one shared instance. It stays null until Instance is first read.
        /// </summary>
        private static MediaDbDAL _dal;
        /// <summary>
        /// Guards only the creation of _dal, not the database work.
        /// </summary>
        private static object _dalLock = new object();
        /// <summary>
        /// Created and opened by EnsureDBConnected and then kept for the life of the instance.
        /// Every data context and raw command in this class runs on it.
        /// </summary>
        private SqlCeConnection _connection;
        /// <summary>
        /// Serialises all database work. Every method that uses _connection takes this lock first,
        /// so only one context or command uses the connection at a time. Some methods call others
        /// that take it again on the same thread, which a C# lock permits.
        /// </summary>
        private object _dataContextLock;

        public static MediaDbDAL Instance
        {
            get
            {
                // Double-checked locking: the outer test skips the lock once the instance exists,
                // and the inner test stops two threads that both passed the outer test from each
                // building an instance.
                if (_dal == null)
                {
                    lock (_dalLock)
                    {
                        if (_dal == null)
                        {
                            _dal = new MediaDbDAL();
                        }
                    }
                }

                return _dal;
            }
        }

        /// <summary>
        /// The lock object must exist before InitializeDB, because that step can create the schema
        /// on the connection.
        /// </summary>
        private MediaDbDAL()
        {
            _dataContextLock = new object();
            InitializeDB();
        }

        /// <summary>
        /// Builds the database only when the .sdf file is absent; an existing file is opened as it
        /// is, with no schema check.
        /// </summary>
        private void InitializeDB()
        {
            // Ensure file exists.  Create if it does not.
            if (!File.Exists(DBPath))
            {
                // The directory is created first because the database engine needs it to exist
                // before it can create the file.
                FileInfo info = new FileInfo(DBPath);
                if (!info.Directory.Exists)
                {
                    info.Directory.Create();
                }

                // CreateDatabase opens the connection itself, so the following EnsureDBConnected
                // finds it open and does nothing more.
                CreateDatabase();
            }

            // Ensure we have a database connection to use.
            EnsureDBConnected();
        }

        private static string CreateScriptPath
        {
            get
            {
                // The table creation script is read from the application data folder, apart from
                // the per-user database file.
                return FENROZA.Common.Common.AppDataPath + @"\MediaDB\Resources\CreateDB.sql";
            }
        }

        /// <summary>
        /// Path to sql ce sdf file
        /// </summary>
        public static string DBPath
        {
            get
            {
                // The file name comes from the executing assembly. For example, an assembly at
                // C:\app\MediaDB.dll gives MediaDB.sdf inside the user data folder.
                string userDir = FENROZA.Common.Common.UserDataPath;

                // trim this assembly's file name and tack on .sdf
                return Path.Combine(userDir, string.Format("{0}.sdf", Path.GetFileNameWithoutExtension(Assembly.GetExecutingAssembly().Location)));
            }
        }

        /// <summary>
        /// Connection string to sql compact edition
        /// </summary>
        private static string ConnectionString
        {
            get { return string.Format("Data Source={0}", DBPath); }
        }

        public IList<ContentItem> GetContentItems()
        {
            // A predicate that is always true, with no sort, returns every content item in
            // database order.
            return GetContentItems(d => true, MediaSort.None);
        }

        /// <summary>
        /// Given some search text, searches over multiple fields of the entry class and returns the list of matching results.
        /// </summary>
        /// <param name="searchTerm"></param>
        /// <returns></returns>
        public IList<ContentItem> GetContentItems(string searchTerm)
        {
            // A null or empty search term signifies that the user wishes to view all items in the database.
            if (String.IsNullOrEmpty(searchTerm))
            {
                // Empty input shows everything rather than matching nothing.
                return GetContentItems();
            }

            // Normalize the search term for comparison
            searchTerm = searchTerm.ToUpper();

            // Grab any entry whose display name, tags, artist or album matches the search term given.
            return GetContentItems(
                d => d.DisplayName.ToUpper().Contains(searchTerm)
            || d.Tags.ToUpper().Contains(searchTerm)
            || d.Artist.ToUpper().Contains(searchTerm)
            || d.Album.ToUpper().Contains(searchTerm), MediaSort.None);
        }

        /// <summary>
        /// Convenience overload with no provider category; the null searchProvider skips the
        /// category switch entirely.
        /// </summary>
        public IList<ContentItem> GetContentItems(string searchTerm, System.Linq.Expressions.Expression<Func<ContentItem, bool>> predicate, int numResults, MediaSort ms)
        {
            return GetContentItems(searchTerm, null, predicate, numResults, ms);
        }
        /// <summary>
        /// Builds a predicate that is true when either input is true. The second lambda is invoked
        /// with the first lambda's parameters, so both bodies test the same item, and the result
        /// reuses the first lambda's parameter list.
        /// </summary>
        public System.Linq.Expressions.Expression<Func<T, bool>> Combine<T>
             (System.Linq.Expressions.Expression<Func<T, bool>> first,
             System.Linq.Expressions.Expression<Func<T, bool>> second)
        {
            // Invoking the second lambda, rather than copying its body, avoids rewriting its
            // parameter to match the first.
            System.Linq.Expressions.InvocationExpression invokedExpr
                = System.Linq.Expressions.Expression.Invoke(second, first.Parameters.Cast<System.Linq.Expressions.Expression>());
            // OrElse short-circuits, so the invoked second predicate is only tested when the first
            // body is false.
            return System.Linq.Expressions.Expression.Lambda<Func<T, bool>>
                (System.Linq.Expressions.Expression.OrElse(first.Body, invokedExpr), first.Parameters);
        }

        /// <summary>
        /// The filters combine with AND in this order: the caller's predicate, then the search term
        /// or any alias owner, then the provider/kind category, then sort, then the
        /// result limit. The limit is applied after sorting, so it keeps the top N of the sorted
        /// order.
        /// </summary>
        public IList<ContentItem> GetContentItems(string searchTerm, string searchProvider, System.Linq.Expressions.Expression<Func<ContentItem, bool>> predicate, int numResults, MediaSort ms)
        {
            // Stays null only if an exception escapes; a normal run always sets it to a list,
            // possibly empty.
            IList<ContentItem> retVal = null;

            // The whole query, including the alias lookup and ToList, runs under the lock, so the
            // context is finished with the connection before the lock is released.
            lock (_dataContextLock)
            {
                // The context is disposed at the end of the block, so results must be fully loaded
                // by ToList before leaving it.
                using (MediaDBDataContext db = new MediaDBDataContext(_connection))
                {
                    // FileType and ProviderName are fetched with each item, so callers can read
                    // them after the context has been disposed.
                    var dlo = new DataLoadOptions();
                    dlo.LoadWith<ContentItem>(d => d.FileType);
                    dlo.LoadWith<ContentItem>(d => d.ProviderName);
                    db.LoadOptions = dlo;

                    // Tracking is off because results are only read, which also makes the returned
                    // items detached.
                    db.ObjectTrackingEnabled = false;
                    // The always-true Where gives an IQueryable variable that each later filter
                    // can reassign.
                    IQueryable<ContentItem> source = db.ContentItems.Where(d => true);
                    if (predicate != null)
                    {
                        source = source.Where(predicate);
                    }

                    // GetAlises takes the same lock again, which works because the lock is already
                    // held by this thread.
                    if (!string.IsNullOrEmpty(searchTerm))
                    {
                        //note - the list holds the search term and the owners of all aliases matching it
                        List<String> searchTerms = new List<string>();

                        //grab all the alias names
                        IList<Aliase> aliases = GetAlises();

                        // The search term itself is always the first entry, so the search works
                        // even when there are no aliases.
                        searchTerms.Add(searchTerm.ToUpper());
                        if (aliases.Count > 0)
                        {
                            
                            // For example, a term "bob" that matches the alias "Bobby" owned by
                            // "Robert" adds "ROBERT". Items containing "ROBERT" are then found too.
                            foreach (Aliase alias in aliases)
                            {
                                // Matching is a case-insensitive substring test on the alias text,
                                // so one term can pull in several owners, and duplicate owners are
                                // added again.
                                if (alias.Alias.ToUpper().Contains(searchTerm.ToUpper()))
                                {
                                    searchTerms.Add(alias.Owner.ToUpper());
                                }
                            }
                        }

                        // The seed is "false" so that the first Combine has something to OR with.
                        // Each entry in the list is ORed, so an item must contain the term or any
                        // matching owner.
                        System.Linq.Expressions.Expression<Func<ContentItem, bool>> searchClause = d => false;

                        // One clause per entry in searchTerms, each testing the same four fields.
                        foreach (string item in searchTerms)
                        {
                            System.Linq.Expressions.Expression<Func<ContentItem, bool>> termClause;
                                // The upper-casing on both sides makes the match case-insensitive.
                                termClause = d => d.DisplayName.ToUpper().Contains(item)
                                || d.Tags.ToUpper().Contains(item)
                                || d.Artist.ToUpper().Contains(item)
                                || d.Album.ToUpper().Contains(item);

                            // Each new clause is ORed in front of the previous result. With terms
                            // BOB and ROBERT the result is ROBERT-test OR (BOB-test OR false).
                            searchClause = Instance.Combine<ContentItem>(termClause, searchClause);
                        }

                            // This is ANDed with the caller's predicate, since both are separate
                            // Where calls on the same source.
                            source = source.Where(searchClause);
                        
                        
                    }

                    // An empty or null category adds no filter.
                    if (!string.IsNullOrEmpty(searchProvider))
                    {
                        // Names that appear nowhere in the switch, and the cases that only break,
                        // such as All, FacebookPictures, OnlinePictures and Websites, leave the
                        // source unfiltered.
                        switch (searchProvider)
                        {
                            // Item kinds are matched by the exact FileType name, such as Music,
                            // Video, Photo, Social or Web.
                            case "All":
                                break;
                            case "AllMusic":
                                source = source.Where(d => d.FileType.Name == "Music");
                                break;
                            case "AllVideos":
                                source = source.Where(d => d.FileType.Name == "Video");
                                break;
                            case "AllPictures":
                                source = source.Where(d => d.FileType.Name == "Photo");
                                break;
                            case "Local":
                                // A missing IsRemote value counts as local, as does zero.
                                source = source.Where(d => d.IsRemote == null || d.IsRemote.Value == 0);
                                break;
                            case "LocalMusic":
                                source = source.Where(d => d.FileType.Name == "Music" && (d.IsRemote == null || d.IsRemote.Value == 0));
                                break;
                            case "LocalVideos":
                                source = source.Where(d => d.FileType.Name == "Video" && (d.IsRemote == null || d.IsRemote.Value == 0));
                                break;
                            case "LocalPictures":
                                source = source.Where(d => d.FileType.Name == "Photo" && (d.IsRemote == null || d.IsRemote.Value == 0));
                                break;
                            case "Removable":
                                // Provider names are compared in lower case, so a stored name in
                                // any casing matches.
                                source = source.Where(d => d.ProviderName.Name.ToLower() == "removabledevicecrawler");
                                break;
                            case "RemovablePictures":
                                source = source.Where(d => d.ProviderName.Name.ToLower() == "removabledevicecrawler" && d.FileType.Name == "Photo");
                                break;
                            case "RemovableVideos":
                                source = source.Where(d => d.ProviderName.Name.ToLower() == "removabledevicecrawler" && d.FileType.Name == "Video");
                                break;
                            case "RemovableMusic":
                                source = source.Where(d => d.ProviderName.Name.ToLower() == "removabledevicecrawler" && d.FileType.Name == "Music");
                                break;
                            case "Facebook":
                                source = source.Where(d => d.ProviderName.Name.ToLower() == "facebook");
                                break;
                            case "FacebookPictures":
                                break;
                            case "Flickr":
                                source = source.Where(d => d.ProviderName.Name.ToLower() == "flickr");
                                break;
                            case "Twitter":
                                source = source.Where(d => d.ProviderName.Name.ToLower() == "twitter");
                                break;
                            case "Online":
                                // Online covers remote items and also any item whose file type is
                                // Web, whatever its IsRemote value.
                                source = source.Where(d => (d.IsRemote.HasValue && d.IsRemote.Value != 0) || d.FileType.Name=="Web");
                                break;
                            case "OnlineMusic":
                                source = source.Where(d => d.FileType.Name == "Music" && d.IsRemote.HasValue && d.IsRemote.Value != 0);
                                break;
                            case "OnlineVideos":
                                source = source.Where(d => d.FileType.Name == "Video" && d.IsRemote.HasValue && d.IsRemote.Value != 0);
                                break;
                            case "OnlinePictures":
                                break;
                            case "OrbPictures":
                                source = source.Where(d => d.FileType.Name == "Photo" && d.ProviderName.Name.ToLower() == "orb");
                                break;
                            case "OrbVideos":
                                source = source.Where(d => d.FileType.Name == "Video" && d.ProviderName.Name.ToLower() == "orb");
                                break;
                            case "SocialAlerts":
                                source = source.Where(d => d.FileType.Name == "Social");
                                break;
                            case "Websites":
                                break;
                            case "YouTube":
                                source = source.Where(d => d.ProviderName.Name.ToLower() == "youtube");
                                break;
                        }
                    }



                    // Sorting comes after every filter and before the limit, so Take keeps the
                    // first N of the sorted order.
                    source = ApplySort(source, ms);

                    // Passing int.MaxValue means no limit; any smaller value is applied with Take.
                    if (numResults < int.MaxValue)
                    {
                        source = source.Take(numResults);
                    }

                    // ToList runs the whole composed query in one database round trip while the
                    // context is still open.
                    retVal = source.ToList();
                }
            }

            return retVal;
        }

        /// <summary>
        /// Unsorted form of the predicate overload; the predicate is applied directly and must not
        /// be null.
        /// </summary>
        public IList<ContentItem> GetContentItems(System.Linq.Expressions.Expression<Func<ContentItem, bool>> predicate)
        {
            return GetContentItems(predicate, MediaSort.None);
        }
        /// <summary>
        /// Looks up one item by MediaID and returns null if it cannot be read.
        /// </summary>
        public ContentItem GetContentItemFromMediaId(String MediaId)
        {
            ContentItem retVal = null;
            lock (_dataContextLock)
            {
                using (MediaDBDataContext db = new MediaDBDataContext(_connection))
                {
                    var dlo = new DataLoadOptions();
                    dlo.LoadWith<ContentItem>(d => d.FileType);
                    dlo.LoadWith<ContentItem>(d => d.ProviderName);
                    db.LoadOptions = dlo;
                    try
                    {
                        db.ObjectTrackingEnabled = false;
                        // Single throws when no row or more than one row matches, so both cases
                        // end in the catch and give null.
                        retVal = db.ContentItems.Single(d => d.MediaID == MediaId);
                    }
                    catch (Exception ex)
                    {
                        // The exception is logged and not rethrown, so callers see only the null
                        // result.
                        FENROZA.Common.Utility.LogFile.LogLine("MediaDbDAL", string.Format("GetContentItemFromMediaId({0}) Caught Exception", MediaId), ex);
                    }
                }
            }
            // Null here means missing, duplicated or failed; the caller cannot tell which.
            return retVal;
        }
        /// <summary>
        /// Runs the predicate and sort with no result limit; unlike the search overload there is no
        /// null check on the predicate.
        /// </summary>
        public IList<ContentItem> GetContentItems(System.Linq.Expressions.Expression<Func<ContentItem, bool>> predicate, MediaSort sort)
        {
            IList<ContentItem> retVal = null;

            lock (_dataContextLock)
            {
                using (MediaDBDataContext db = new MediaDBDataContext(_connection))
                {
                    var dlo = new DataLoadOptions();
                    dlo.LoadWith<ContentItem>(d => d.FileType);
                    dlo.LoadWith<ContentItem>(d => d.ProviderName);
                    db.LoadOptions = dlo;

                    db.ObjectTrackingEnabled = false;
                    // The predicate is passed straight to Where and becomes part of the SQL query.
                    IQueryable<ContentItem> source = db.ContentItems.Where(predicate);
                    source = ApplySort(source, sort);
                    retVal = source.ToList();
                }
            }

            return retVal;
        }
        /// <summary>
        /// Same as the sorted predicate overload but always applies Take, with no int.MaxValue
        /// shortcut.
        /// </summary>
        public IList<ContentItem> GetContentItems(System.Linq.Expressions.Expression<Func<ContentItem, bool>> predicate, MediaSort sort, int numResults)
        {
            IList<ContentItem> retVal = null;

            lock (_dataContextLock)
            {
                using (MediaDBDataContext db = new MediaDBDataContext(_connection))
                {
                    var dlo = new DataLoadOptions();
                    dlo.LoadWith<ContentItem>(d => d.FileType);
                    dlo.LoadWith<ContentItem>(d => d.ProviderName);
                    db.LoadOptions = dlo;

                    db.ObjectTrackingEnabled = false;
                    IQueryable<ContentItem> source = db.ContentItems.Where(predicate);
                    source = ApplySort(source, sort);
                    // The limit follows the sort, so for example ModifiedDateDesc with 10 gives
                    // the ten newest matching items.
                    source = source.Take(numResults);
                    retVal = source.ToList();
                }
            }

            return retVal;
        }

        /// <summary>
        /// Turns a string into a SQL literal: null or empty gives the bare keyword NULL, and
        /// anything else is quoted with single quotes doubled. For example, O'Brien becomes
        /// 'O''Brien'.
        /// </summary>
        public static string sqlEncode(string source)
        {
            // Returned unchanged for null or empty input, so an empty string is written as SQL
            // NULL, not as two quotes.
            string retVal = "NULL";

            if (!string.IsNullOrEmpty(source))
            {
                try
                {
                    // Doubling each single quote keeps it inside the literal instead of ending the
                    // string.
                    retVal = "'" + source.Replace("'","''") + "'";
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                    Console.WriteLine(ex.StackTrace);
                    retVal = "NULL";
                }
            }

            return retVal;
        }

        /// <summary>
        /// Adds a named parameter to a SQL command, mapping null and empty strings to database
        /// NULL.
        /// </summary>
        private static void AddParameter(SqlCeCommand cmd, string name, string value)
        {
            // Empty strings are stored as NULL, the same as null, so an empty field is read back
            // as null.
            SqlCeParameter parameter = cmd.Parameters.AddWithValue(name, String.IsNullOrEmpty(value) ? (object)DBNull.Value : value);
            // Values over 4000 characters are typed as NText, the large-text type; shorter ones
            // keep the type inferred from the string value.
            if (value != null && value.Length > 4000)
            {
                parameter.SqlDbType = SqlDbType.NText;
            }
        }

        /// <summary>
        /// Inserts one item with a parameterised command and, on success, writes the new row index
        /// back into data.IdxContentItems.
        /// </summary>
        public bool AddContentItem(ContentItem data)
        {
            lock (_dataContextLock)
            {
                // Escaped sequences in the display name are turned into real characters before
                // storing; a null name is stored as NULL because the empty string maps to DBNull.
                string displayName = DecodeEncodedNonAsciiCharacters(data.DisplayName ?? String.Empty);
                string fileTypeIdx = data.FileTypesIdx.ToString();
                string providerIdx = data.ProvidersIdx.ToString();
                string size = (data.Size != null ? data.Size.Value.ToString() : "0");
                // The modified time is cut down to the whole minute by removing the leftover
                // ticks. For example, 10:42:37.5 becomes 10:42:00.
                DateTime modifiedTime = data.ModifiedTime.AddTicks(-(data.ModifiedTime.Ticks % TimeSpan.TicksPerMinute));
                // An item without an Owner is stored with the current Windows user as its owner.
                string userName = String.IsNullOrEmpty(data.Owner) ? DecodeEncodedNonAsciiCharacters(Environment.UserName ?? String.Empty) : data.Owner;
                // Missing width, size or duration is stored as 0 rather than NULL.
                string width = (data.Width != null ? (data.Width.Value.ToString()) : "0");
                string duration = (data.Duration != null ? (data.Duration.Value.ToString()) : "0");
                // ItemTypeIdx is different: a missing value is written as the SQL keyword NULL.
                string itemTypeIdx = data.ItemTypeIdx != null ? data.ItemTypeIdx.Value.ToString() : "NULL";
                string isFavorite = data.IsFavorite ? "1" : "0";


                // The numeric and flag values go into the SQL text with string formatting, while
                // every string value goes through a parameter.
                string cmdText = String.Format("insert into ContentItems (DisplayName, Url, FileTypesIdx, ProvidersIdx, Size, ModifiedTime, Location, Tags, ExtendedPropertiesStore, Owner, Album, Artist, Width, Duration, LocalThumbnailPath, ItemTypeIdx,IsFavorite,ExtraInfo) VALUES (@DisplayName, @Url, {0}, {1}, {2}, @ModifiedTime, @Location, @Tags, @ExtendedPropertiesStore, @Owner, @Album, @Artist, {3}, {4}, @LocalThumbnailPath, {5}, {6}, @ExtraInfo)",
                    fileTypeIdx, providerIdx, size, width, duration, itemTypeIdx, isFavorite);
                using (SqlCeCommand myCmd = new SqlCeCommand(cmdText, _connection))
                {
                    AddParameter(myCmd, "@DisplayName", displayName);
                    AddParameter(myCmd, "@Url", data.Url);
                    myCmd.Parameters.AddWithValue("@ModifiedTime", modifiedTime);
                    AddParameter(myCmd, "@Location", data.Location);
                    AddParameter(myCmd, "@Tags", data.Tags);
                    AddParameter(myCmd, "@ExtendedPropertiesStore", data.ExtendedPropertiesStore);
                    AddParameter(myCmd, "@Owner", userName);
                    AddParameter(myCmd, "@Album", data.Album);
                    AddParameter(myCmd, "@Artist", data.Artist);
                    AddParameter(myCmd, "@LocalThumbnailPath", data.LocalThumbnailPath);
                    AddParameter(myCmd, "@ExtraInfo", data.ExtraInfo);

                    // The insert affects one row on success; any other count is treated as
                    // failure.
                    int count = myCmd.ExecuteNonQuery();
                    if (count == 1)
                    {
                        // The new row's index is read back on the same connection, so it is
                        // this insert's whatever its Url.
                        using (SqlCeCommand idCmd = new SqlCeCommand("SELECT @@IDENTITY", _connection))
                        {
                            data.IdxContentItems = Convert.ToInt64(idCmd.ExecuteScalar());
                        }
                        return true;
                    }
                    else
                    {
                        // On failure the item's index is left as it was.
                        return false;
                    }
                }
            }
        }

        /// <summary>
        /// Deletes by row index alone and reports true only when exactly one row was removed.
        /// </summary>
        public bool RemoveContentItem(ContentItem contentItem)
        {
            lock (_dataContextLock)
            {
                // The index is a number formatted into the SQL text, so no parameter is used here.
                string cmdText = string.Format("DELETE FROM CONTENTITEMS WHERE IdxContentItems={0}",
                    contentItem.IdxContentItems);

                using (SqlCeCommand myCmd = new SqlCeCommand(cmdText, _connection))
                {
                    int count = myCmd.ExecuteNonQuery();

                    // Deleting a row that no longer exists returns false.
                    return (count == 1);
                }
            }
        }


        /// <summary>
        /// Returns the FileType with the given name, creating it first if it is missing, so the
        /// result is not null for a new name.
        /// </summary>
        public FileType GetFileType(string fileType)
        {
            // The creation runs in its own context and lock, before the separate read below.
            EnsureFileTypeExists(fileType);
            FileType toRet = null;

            lock (_dataContextLock)
            {
                using (MediaDBDataContext db = new MediaDBDataContext(_connection))
                {
                    db.ObjectTrackingEnabled = false;
                    toRet = db.FileTypes.Where(d => d.Name == fileType).FirstOrDefault();
                }
            }

            return toRet;
        }
        /// <summary>
        /// Inserts a FileType row with the given name only when none exists; duplicates are not
        /// added by this method.
        /// </summary>
        private void EnsureFileTypeExists(string fileType)
        {
            FileType toRet = null;
            lock (_dataContextLock)
            {
                using (MediaDBDataContext db = new MediaDBDataContext(_connection))
                {
                    // Tracking stays on in this context because the new row is inserted through
                    // it.
                    toRet = db.FileTypes.Where(d => d.Name == fileType).FirstOrDefault();
                    if (toRet == null)
                    {
                        toRet = new FileType();
                        toRet.Name = fileType;
                        db.FileTypes.InsertOnSubmit(toRet);
                        db.SubmitChanges();
                    }
                }
            }
        }

        /// <summary>
        /// Like GetFileType, it creates the provider if needed and then reads it back in a second
        /// context.
        /// </summary>
        public ProviderName GetProvider(string providerName)
        {
            EnsureProviderExists(providerName);
            ProviderName toRet = null;

            lock (_dataContextLock)
            {
                using (MediaDBDataContext db = new MediaDBDataContext(_connection))
                {
                    db.ObjectTrackingEnabled = false;
                    ProviderName provider = db.ProviderNames.Where(d => d.Name == providerName).FirstOrDefault();
                    if (provider != null)
                    {
                        // A fresh object holding only the index and name is returned rather than
                        // the entity from the context.
                        toRet = new ProviderName { IdxProviderNames = provider.IdxProviderNames, Name = provider.Name};
                    }
                }
            }

            return toRet;
        }
        /// <summary>
        /// Inserts a provider row when no row with that exact name exists.
        /// </summary>
        private void EnsureProviderExists(string providerName)
        {
            lock (_dataContextLock)
            {
                using (MediaDBDataContext db = new MediaDBDataContext(_connection))
                {
                    if (db.ProviderNames.Where(d => d.Name == providerName).FirstOrDefault() == null)
                    {
                        ProviderName provider = new ProviderName();
                        provider.Name = providerName;
                        db.ProviderNames.InsertOnSubmit(provider);
                        db.SubmitChanges();
                    }
                }
            }
        }

        /// <summary>
        /// Reads every group name with tracking off and returns them as a list.
        /// </summary>
        public IList<GroupName> GetGroupNames()
        {
            IList<GroupName> retVal = null;
            lock (_dataContextLock)
            {
                using (MediaDBDataContext db = new MediaDBDataContext(_connection))
                {
                    db.ObjectTrackingEnabled = false;
                    var groups = db.GroupNames;
                    retVal = groups.ToList();
                }
            }
            return retVal;
        }

        /// <summary>
        /// Returns an existing group name, or inserts one and returns the new object.
        /// </summary>
        public GroupName GetGroupNameOrInsert(string groupName)
        {
            GroupName retVal = null;
            lock (_dataContextLock)
            {
                using (MediaDBDataContext db = new MediaDBDataContext(_connection))
                {
                    // Tracking is left on so that the new object can be inserted and submitted
                    // through this same context.
                    retVal = db.GroupNames.Where(d => d.GroupName1 == groupName).FirstOrDefault();
                    if (retVal == null)
                    {
                        retVal = new GroupName();
                        retVal.GroupName1 = groupName;
                        db.GroupNames.InsertOnSubmit(retVal);
                        // The object returned is the same instance that was submitted.
                        db.SubmitChanges();
                    }
                }
            }
            return retVal;
        }
        /// <summary>
        /// Read-only lookup; returns null when no group has that name, and never inserts.
        /// </summary>
        public GroupName GetGroupName(string groupName)
        {
            GroupName retVal = null;
            lock (_dataContextLock)
            {
                using (MediaDBDataContext db = new MediaDBDataContext(_connection))
                {
                    db.ObjectTrackingEnabled = false;
                    retVal = db.GroupNames.Where(d => d.GroupName1 == groupName).FirstOrDefault();
                }
            }
            return retVal;
        }
        /// <summary>
        /// Deletes the group name row with the same index as the one passed in.
        /// </summary>
        public bool RemoveGroupName(GroupName groupName)
        {
            lock (_dataContextLock)
            {
                using (MediaDBDataContext db = new MediaDBDataContext(_connection))
                {
                    // Single throws when no row has the given index, so a missing group raises an
                    // exception rather than returning false.
                    var toDelete = db.GroupNames.Single(d => d.IdxGroupNames == groupName.IdxGroupNames);
                    if (toDelete != null)
                    {
                        db.GroupNames.DeleteOnSubmit(toDelete);
                        db.SubmitChanges();
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the distinct owners of content items followed by the distinct alias names.
        /// </summary>
        public IList<string> GetOwnersAndAliases()
        {
            IList<string> toRet = null;

           
            lock (_dataContextLock)
            {
                using (MediaDBDataContext db = new MediaDBDataContext(_connection))
                {

                    db.ObjectTrackingEnabled = false;
                    // Distinct runs in SQL on the owner column.
                    toRet =  db.ContentItems.Select(d => d.Owner).Distinct().ToList();


                    IList<string> aliases = db.Aliases.Select(d => d.Alias).Distinct().ToList();

                    // Aliases are appended after the owners without any check, so a name that is
                    // both an owner and an alias appears twice.
                    foreach (String alias in aliases)
                    {
                        toRet.Add(alias);
                    }

                }
            }

            return toRet;
        }

        /// <summary>
        /// Returns one content item per group of items that the comparer treats as equal.
        /// </summary>
        public IList<ContentItem> GetOwnersAsContentItems(IEqualityComparer<ContentItem> comparer)
        {
            IList<ContentItem> toRet = null;

            lock (_dataContextLock)
            {
                using (MediaDBDataContext db = new MediaDBDataContext(_connection))
                {
                    // All items are loaded into memory before Distinct, because the comparer is
                    // .NET code and cannot be turned into SQL.
                    toRet = db.ContentItems.ToList().Distinct(comparer).ToList();
                }
            }
            return toRet;
        }

        /// <summary>
        /// Returns every group entry whose GroupNamesIdx equals the given index; an unknown index
        /// gives an empty list.
        /// </summary>
        public IList<GroupEntry> GetGroupEntries(long groupIndex)
        {
            IList<GroupEntry> toRet = null;
            lock (_dataContextLock)
            {
                using (MediaDBDataContext db = new MediaDBDataContext(_connection))
                {
                    db.ObjectTrackingEnabled = false;
                    var entries = db.GroupEntries.Where(c => c.GroupNamesIdx == groupIndex);
                    toRet = entries.ToList();
                }
            }
            return toRet;
        }

        /// <summary>
        /// Adds an owner to a group. It returns true whenever SubmitChanges succeeds; a failure
        /// throws instead.
        /// </summary>
        public bool AddGroupEntry(long groupNameIndex, string owner)
        {
            lock (_dataContextLock)
            {
                using (MediaDBDataContext db = new MediaDBDataContext(_connection))
                {
                    GroupEntry entry = new GroupEntry
                    {
                        GroupNamesIdx = groupNameIndex,
                        Owner = owner

                    };
                    db.GroupEntries.InsertOnSubmit(entry);
                    db.SubmitChanges();
                }
            }
            // The result is always true; errors surface only as exceptions.
            return true;
        }

        /// <summary>
        /// Deletes every entry of one group with a single SQL statement and returns true when at
        /// least one row was removed.
        /// </summary>
        public bool RemoveGroupEntries(long groupIndex)
        {
            lock (_dataContextLock)
            {
                using (SqlCeCommand myCmd = new SqlCeCommand("DELETE FROM GroupEntries WHERE GroupNamesIdx=" + groupIndex, _connection))
                {
                    int count = myCmd.ExecuteNonQuery();

                    // A group with no entries returns false even though the statement succeeded.
                    return (count > 0);
                }
            }
        }

        /// <summary>
        /// Returns all alias rows whose index is positive.
        /// </summary>
        public IList<Aliase> GetAlises()
        {
            IList<Aliase> toRet = null;
            lock (_dataContextLock)
            {
                using (MediaDBDataContext db = new MediaDBDataContext(_connection))
                {
                    db.ObjectTrackingEnabled = false;
                    // Only rows with an index above zero are returned.
                    var entries = db.Aliases.Where(c => c.IdxAliases > 0);
                    toRet = entries.ToList();
                }
            }
            return toRet;
        }
        /// <summary>
        /// Deletes the alias row with the same index; Single throws when that row is missing.
        /// </summary>
        public bool RemoveAlias(Aliase alias)
        {
            lock (_dataContextLock)
            {
                using (MediaDBDataContext db = new MediaDBDataContext(_connection))
                {
                    var toDelete = db.Aliases.Single(d => d.IdxAliases == alias.IdxAliases);
                    if (toDelete != null)
                    {
                        db.Aliases.DeleteOnSubmit(toDelete);
                        db.SubmitChanges();
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
        }
        /// <summary>
        /// Inserts an alias row; the return value is always true, and failures throw.
        /// </summary>
        public bool AddAlias(String aliasText, String owner, String localThumbnailPath)
        {
            lock (_dataContextLock)
            {
                using (MediaDBDataContext db = new MediaDBDataContext(_connection))
                {
                    Aliase alias = new Aliase
                    {
                        Alias = aliasText,
                        Owner = owner,
                        LocalThumbnailPath = localThumbnailPath

                    };
                    db.Aliases.InsertOnSubmit(alias);
                    db.SubmitChanges();
                }
            }
            return true;
        }
        /// <summary>
        /// Collects the group names found on content items, each at most once, in the order they
        /// are first seen.
        /// </summary>
        public IList<String> GetGroups(SocialGroup socialGroup)
        {
            IList<String> toRet = new List<String>();
            lock (_dataContextLock)
            {
                using (MediaDBDataContext db = new MediaDBDataContext(_connection))
                {
                    db.ObjectTrackingEnabled = false;
                    IEnumerable<ContentItem> contentItems = null;
                    // Twitter and Facebook are chosen by the item's Location text, not by provider
                    // name.
                    switch (socialGroup)
                    {
                        case SocialGroup.All:
                            contentItems = db.ContentItems;
                            break;
                        case SocialGroup.Twitter:
                            contentItems = db.ContentItems.Where(x => x.Location == "twitter");
                            break;
                        case SocialGroup.Facebook:
                            contentItems = db.ContentItems.Where(x => x.Location == "facebook");
                            break;
                    }
                    // Enumerating runs the query here while the context is open, and each item's
                    // own GetGroups supplies the names.
                    foreach (ContentItem contentItem in contentItems)
                    {
                        if (contentItem != null)
                        {
                            IList<String> groups = contentItem.GetGroups();
                            foreach (String groupName in groups)
                            {
                                // The list lookup skips names already collected; empty or null
                                // names are never added.
                                if (!toRet.Contains(groupName)
                                    && !String.IsNullOrEmpty(groupName))
                                {
                                    toRet.Add(groupName);
                                }
                            }
                        }
                    }
                }
            }
            return toRet;
        }

        /// <summary>
        /// Creates the empty database file, opens the connection, then runs the creation script
        /// through DBHelpers.ProcessScript.
        /// </summary>
        private void CreateDatabase()
        {
            // Fails if the file already exists, which is why InitializeDB only calls this when the
            // file is missing.
            SqlCeEngine eng = new SqlCeEngine(ConnectionString);
            eng.CreateDatabase();

            // The script needs an open connection, so the connection is made here before the
            // tables are created.
            EnsureDBConnected();

            // Create tables
            string sql = File.ReadAllText(CreateScriptPath);
            // The whole script text is handed over at once; how it is split into statements is up
            // to DBHelpers.
            FENROZA.BackEnd.MediaDB.Util.DBHelpers.ProcessScript(_connection, sql);
        }

        /// <summary>
        /// Creates the connection once and opens it whenever it is found closed; an already open
        /// connection is left alone.
        /// </summary>
        private void EnsureDBConnected()
        {
            if (_connection == null)
            {
                _connection = new SqlCeConnection(ConnectionString);
            }

            // Only the Closed state triggers Open; a connection in any other state is used as it
            // is.
            if (_connection.State == ConnectionState.Closed)
            {
                _connection.Open();
            }
        }

        /// <summary>
        /// Adds an ordering to the query without running it; MediaSort.None and unknown values
        /// leave the order as the database returns it.
        /// </summary>
        private IQueryable<ContentItem> ApplySort(IQueryable<ContentItem> source, MediaSort sort)
        {
            IQueryable<ContentItem> retVal = source;

            switch (sort)
            {
                case MediaSort.ModifiedDateAsc:
                    retVal = source.OrderBy(d => d.ModifiedTime);
                    break;
                case MediaSort.ModifiedDateDesc:
                    retVal = source.OrderByDescending(d => d.ModifiedTime);
                    break;
                case MediaSort.FavoritesThenNewMedia:
                    // Favourites come first, then within each group newer items come before older
                    // ones.
                    retVal = source.OrderByDescending(d => d.IsFavorite).ThenByDescending(d => d.ModifiedTime);

                    break;
                case MediaSort.None:
                default:
                    break;
            }
            return retVal;
        }

        public void ClearPendingChanges()
        {
        }

        /// <summary>
        /// Loads the item with tracking on, changes its favourite flag and submits the change.
        /// </summary>
        public void SetIsFavorite(ContentItem ci, bool isFavourite)
        {
            lock (_dataContextLock)
            {
                using (MediaDBDataContext db = new MediaDBDataContext(_connection))
                {
                    try
                    {
                        ContentItem item = db.ContentItems.Single(d => d.IdxContentItems == ci.IdxContentItems);
                        if (item != null)
                        {
                            // Only the database row is changed; the ci object passed in keeps its
                            // old IsFavorite value.
                            item.IsFavorite = isFavourite;
                            db.SubmitChanges();
                        }
                    }
                    catch (Exception ex)
                    {
                        FENROZA.Common.Utility.LogFile.LogLine("MediaDbDAL", "Caught Exception in SetIsFavorite", ex);
                    }
                }
            }
        }

        /// <summary>
        /// Inserts the items one at a time; each call takes the lock on its own, and each result is
        /// ignored.
        /// </summary>
        public void AddContentItems(List<ContentItem> toAdd)
        {
            foreach (ContentItem itm in toAdd)
            {
                AddContentItem(itm);
            }
        }

        /// <summary>
        /// Deletes thumbnails and rows for the given items under one lock, so no other database
        /// work runs in between.
        /// </summary>
        public void RemoveContentItems(List<ContentItem> list)
        {
            lock (_dataContextLock)
            {
                using (MediaDBDataContext db = new MediaDBDataContext(_connection))
                {
                    foreach (ContentItem itm in list)
                    {
                        // This lookup only confirms that the row exists; the delete itself is done
                        // by RemoveContentItem on the raw connection.
                        ContentItem item = db.ContentItems.FirstOrDefault(d => d.IdxContentItems == itm.IdxContentItems);
                        if (item != null)
                        {
                            try
                            {
                                // The thumbnail file is deleted before the row. If the delete
                                // throws, the row is kept, and the error is logged.
                                if (!String.IsNullOrEmpty(item.LocalThumbnailPath) && File.Exists(item.LocalThumbnailPath))
                                {
                                    File.Delete(item.LocalThumbnailPath);
                                }
                                // The nested call takes the lock again on the same thread, which
                                // is allowed.
                                RemoveContentItem(itm);
                            } 
                            catch(Exception ex)
                            {
                                FENROZA.Common.Utility.LogFile.LogLine("MediaDbDAL", "Caught Exception in RemoveContentItems", ex);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the upload entries that match the predicate, read with tracking off.
        /// </summary>
        public IList<UploadEntry> GetUploadEntries(System.Linq.Expressions.Expression<Func<UploadEntry, bool>> predicate)
        {
            IList<UploadEntry> retVal = null;
            lock (_dataContextLock)
            {
                using (MediaDBDataContext db = new MediaDBDataContext(_connection))
                {
                    db.ObjectTrackingEnabled = false;
                    IQueryable<UploadEntry> source = db.UploadEntries.Where(predicate);
                    retVal = source.ToList();
                }
            }
            return retVal;
        }

        /// <summary>
        /// Inserts the entry through a context; always returns true, and failures throw.
        /// </summary>
        public bool AddUploadEntry(UploadEntry uploadEntry)
        {
            lock (_dataContextLock)
            {
                using (MediaDBDataContext db = new MediaDBDataContext(_connection))
                {
                    db.UploadEntries.InsertOnSubmit(uploadEntry);
                    db.SubmitChanges();
                }
            }
            return true;
        }

        /// <summary>
        /// Deletes the upload entry with the same index and returns false when none exists.
        /// </summary>
        public bool RemoveUploadEntry(UploadEntry uploadEntry)
        {
            lock (_dataContextLock)
            {
                using (MediaDBDataContext db = new MediaDBDataContext(_connection))
                {
                    var toDelete = db.UploadEntries.FirstOrDefault(d => d.IdxUploadEntries == uploadEntry.IdxUploadEntries);
                    if (toDelete != null)
                    {
                        db.UploadEntries.DeleteOnSubmit(toDelete);
                        db.SubmitChanges();
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
        }

        /// <summary>
        /// Writes the new status to the stored row and to the caller's object together.
        /// </summary>
        public void UpdateUploadEntryStatus(UploadEntry item, eUploadStatusType status)
        {
            lock (_dataContextLock)
            {
                using (MediaDBDataContext db = new MediaDBDataContext(_connection))
                {
                    var toGet = db.UploadEntries.FirstOrDefault(d => d.IdxUploadEntries == item.IdxUploadEntries);
                    if (toGet != null)
                    {
                        toGet.StatusType = status;
                        // The caller's copy is only changed when a stored row was found, and it is
                        // set before the change is submitted.
                        item.StatusType = status;
                        db.SubmitChanges();
                    }
                }
            }
         }

        /// <summary>
        /// Looks up a file type by index; returns null when none matches and never creates one.
        /// </summary>
        public FileType GetFileType(long fileTypeIdx)
        {
            lock (_dataContextLock)
            {
                using (MediaDBDataContext db = new MediaDBDataContext(_connection))
                {
                    db.ObjectTrackingEnabled = false;
                    var fileType = db.FileTypes.FirstOrDefault(d => d.IdxFileTypes == fileTypeIdx);
                    // Returning inside the lock and using block is fine because the entity is
                    // complete and tracking is off.
                    return fileType;
                }
            }
        }

        /// <summary>
        /// This takes _dataContextLock, because it uses the shared connection. Rows are matched by
        /// Url, so every row with that Url gets the path.
        /// </summary>
        public void UpdateThumbnails(IEnumerable<ContentItem> list)
        {
            string cmdText = "";
            lock (_dataContextLock)
            {
                // Each item is updated with its own command and its own try block, so one failure
                // does not stop the rest.
                foreach (ContentItem itm in list)
                {
                    try
                    {
                        cmdText = "UPDATE CONTENTITEMS SET LocalThumbnailPath=@LocalThumbnailPath WHERE URL=@Url";
                        using (SqlCeCommand myCmd = new SqlCeCommand(cmdText, _connection))
                        {
                            AddParameter(myCmd, "@LocalThumbnailPath", itm.LocalThumbnailPath);
                            AddParameter(myCmd, "@Url", itm.Url);
                            // Returns the row count, which is not checked; an item whose Url
                            // matches no row changes nothing.
                            myCmd.ExecuteNonQuery();
                        }
                    }
                    catch (Exception ex)
                    {
                        // Only the message is written to the console; the failed item is skipped.
                        Console.WriteLine(ex.Message);
                    }
                }
            }
        }

        #region Utility
        /// <summary>
        /// Decodes provided string replacing unicode encoded entries with their encodings.
        /// </summary>
        /// <param name="value">String to decode</param>
        /// <returns>Decoded string</returns>
        private static string DecodeEncodedNonAsciiCharacters(string value)
        {
            return Regex.Replace(
                value,
                @"\\u(?<Value>[a-fA-F0-9]{4})",
                delegate(Match m)
                {
                    return ((char)int.Parse(m.Groups["Value"].Value, NumberStyles.HexNumber)).ToString();
                });
        }
        #endregion
    }
}

using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data.OleDb;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Media.Imaging;
using System.Xml.Serialization;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Threading;
using System.Windows;

using FENROZA.BackEnd.MediaDB;
using FENROZA.BackEnd.MediaDB.Util;
using FENROZA.BackEnd.Thumbnails;
using FENROZA.Common.Utility;
using FENROZA.Common.Utility.Mediator;
using FENROZA.Common.Utility.Logging;
using FENROZA.Common;
using FENROZA.Common.Model;
using Common = FENROZA.Common.Common;
using FENROZA.BackEnd.Properties;
using FENROZA.Localization.Foundation.Private;

namespace FENROZA.BackEnd.FileCrawling
{
	public class FileCrawler : IDisposable
	{
		#region constants
		private const string FileCrawlerProviderName = "FusionMediaCrawler";
		private const string VideoFileTypeName = "Video";
        private const string MusicFileTypeName = "Music";
		private const string PhotoFileTypeName = "Photo";
		#endregion

		#region Private Data 

		private static object _fileCrawlerLock = new object();
		//Singleton instance
		private static FileCrawler _instance = null;
		//Semaphore to trigger filesystem reconciliation
		private Semaphore _refreshSemaphore;
		//Worker thread to read file system and update local search index
		private BackgroundWorker _workerThread;
		//Local mapping of drive letters to drive types
		private Dictionary<string, DriveType> _DriveTypes;
		//Local mapping of file extensions to file kind
		private Dictionary<string, long> _ExtensionTypeDictionary;
		//Temporary storage location
		private string _TempPath;
        private string _AppDataPath;
        private string _ProgramDataPath;

        private long _noneFt;
        private long _providerIdx;
        //Thumbnail generator
        private ThumbnailCache _thumbnailCache;
		#endregion

		#region Properties
		//Singleton instance retriever
		public static FileCrawler Instance
		{
			get
			{
				// Double-checked lock: the outer check skips locking once the instance exists, and
				// the inner check stops two threads from both building one.
				if (_instance == null)
				{
					lock (_fileCrawlerLock)
					{
						if (_instance == null)
						{
							_instance = new FileCrawler();
						}
					}
				}
				return _instance;
			}
		}
		public static string ThumbnailPath
		{
			get
			{
				return Path.Combine(FENROZA.Common.Common.UserDataPath, "Thumbnails");
			}
		}
		#endregion


        private int _thumbnailBuffer = Settings.Default.FileCrawlerDefaultThumbnailBuffer;

        private int _thumbnailWidth = Settings.Default.FileCrawlerDefaultThumbnailWidth;

        #region Constructors
		//Initializer worker thread
		private FileCrawler()
		{
			//Create the semaphore
			_refreshSemaphore = new Semaphore(0, 1 );

			//Build a dictionary of drive types
			_DriveTypes = GetDriveTypes();

            _noneFt = MediaDbDAL.Instance.GetFileType("None").IdxFileTypes;
            _providerIdx = MediaDbDAL.Instance.GetProvider(FileCrawler.FileCrawlerProviderName).IdxProviderNames;
			
            //Make the thumbnail data path
			if (!Directory.Exists(ThumbnailPath))
			{
				Directory.CreateDirectory(ThumbnailPath);
			}

            // Initialize our thumbnail cache
            _thumbnailCache = new ThumbnailCache();

            //Create our background worker
			_workerThread = new BackgroundWorker();
			_workerThread.WorkerReportsProgress = true;
			_workerThread.WorkerSupportsCancellation = true;
			_workerThread.DoWork += new DoWorkEventHandler(ReconcileFileIndex);
			_workerThread.ProgressChanged += new ProgressChangedEventHandler(ReconciliationProgress);
			// The worker starts from the constructor, so the first Instance access begins
			// crawling. It waits on the semaphore until it is signalled or the timeout elapses.
			_workerThread.RunWorkerAsync();
		}

		#endregion Constructors

		#region Public Methods

		//Signal the file crawler to crawl
		public void SignalFileCrawler()
		{
			try
			{
				// Releasing a semaphore that is already full throws SemaphoreFullException. That
				// case is ignored because a pass is already pending.
				_refreshSemaphore.Release();
			}
			catch (SemaphoreFullException)
			{ }
		}

        public void SetThumbnailBuffer(int buffer)
        {
            _thumbnailBuffer = buffer;
        }

        public void SetThumbnailWidth(int width)
        {
            _thumbnailWidth = width;
        }
		#endregion Public Methods

		#region Private Methods

		//Filesystem reconiliation method for background worker
		//  The local search index is updated to reflect the state of the filesystem
		private void ReconcileFileIndex(object sender, DoWorkEventArgs e)
		{
			LogFile.LogLine("FileCrawler::ReconcileFileIndex() enter");
			Thread.CurrentThread.Priority = ThreadPriority.BelowNormal;
			while (true)
			{
                LogFile.LogLine("FileCrawler::ReconcileFileIndex() wait");
                //wait for the loop timeout or being signaled
                _refreshSemaphore.WaitOne(TimeSpan.FromMinutes(Settings.Default.FileSystemReconciliationTimeoutInMinutes));
				//cancel if requested
				if (_workerThread.CancellationPending)
				{
					e.Cancel = true;
					break;
				}

                Mediator.Instance.NotifyColleagues(MediatorTopic.WriteStatus,
                new StatusMessageModel() { Category = "filecrawler", Message = Localization.Foundation.Private.Common.ReconcileFileIndex, Status = FENROZA.Common.Model.MessageStatus.File });

                Mediator.Instance.NotifyColleagues(MediatorTopic.WriteStatus,
                new StatusMessageModel() { Category = "filecrawler", Message = Localization.Foundation.Private.Common.Checkinglocalmedia, Status = FENROZA.Common.Model.MessageStatus.Busy, Flags = MessageFlags.Spinner });

                try
				{
					LogFile.LogLine("FileCrawler::ReconcileFileIndex() run");

					//pull the files from local search index
					IList<ContentItem> items = GetFilesFromSearch();
                    if (_workerThread.CancellationPending)
                    {
                        e.Cancel = true;
                        break;
                    }
                    MediaDbDAL.Instance.ClearPendingChanges();

					//pull the files that we have in our database
					Dictionary<string, ContentItem> existingItems = BuildExistingFileDictionary();
                    if (_workerThread.CancellationPending)
                    {
                        e.Cancel = true;
                        break;
                    }

					List<ContentItem> addedItems = new List<ContentItem>();
					List<ContentItem> existingValidItems = new List<ContentItem>();
					foreach (ContentItem item in items)
					{
						// A URL found in both the index and the database is moved out of
						// existingItems, so whatever is left after this loop is exactly the set of
						// database rows whose files are no longer indexed.
						if (existingItems.ContainsKey( item.Url))
						{
							existingValidItems.Add(existingItems[item.Url]);
							existingItems.Remove(item.Url);
						}
						else
						{
							addedItems.Add(item);
						}
					}

                    if (_workerThread.CancellationPending)
                    {
                        e.Cancel = true;
                        break;
                    }

                    //interate over the new items in bundles of n, save off metadata, update thumbnails, then reporting progress
                    //to the UI
					List<List<ContentItem>> batches = new List<List<ContentItem>>();
					int batchIndex = 0;
					batches.Add(new List<ContentItem>());
					for (int i = 0; i < addedItems.Count; i++)
					{
						batches[batchIndex].Add(addedItems[i]);
						// A batch is flushed when it reaches _thumbnailBuffer items or at the last
						// added item, so a final partial batch is still saved. With 25 new items
						// and a buffer of 10, batches of 10, 10 and 5 are written. A buffer of
						// zero or less never matches the count, so everything goes out as one
						// batch at the end.
						if (batches[batchIndex].Count == _thumbnailBuffer || i == addedItems.Count - 1)
						{
							// Items are saved to the database before their thumbnails are made,
							// because ProcessThumbnails names a new thumbnail file after
							// IdxContentItems.
							MediaDbDAL.Instance.AddContentItems(batches[batchIndex]);

							ProcessThumbnails(batches[batchIndex]);
							MediaDbDAL.Instance.UpdateThumbnails(batches[batchIndex]);
							Mediator.Instance.NotifyColleagues(MediatorTopic.VisualizerSearchCompleted, null);

							batchIndex++;
							batches.Add(new List<ContentItem>());
						}
					}

                    if (_workerThread.CancellationPending)
                    {
                        e.Cancel = true;
                        break;
                    }

					//Update the thumbnails for the existing items
					ProcessThumbnails(existingValidItems);

                    if (_workerThread.CancellationPending)
                    {
                        e.Cancel = true;
                        break;
                    }

					//Remove the remaining items in existingItems, they had been previously added but no longer exist on the file system
					MediaDbDAL.Instance.RemoveContentItems(existingItems.Values.ToList());
					// Each removed item's thumbnail file is deleted as well, so no orphan JPEGs
					// are left in the thumbnail folder.
					foreach (var item in existingItems.Values)
					{
						if (File.Exists(item.LocalThumbnailPath))
						{
							File.Delete(item.LocalThumbnailPath);
						}
					}

					// Bit 0x1 means items were added and bit 0x2 means items were removed.
					// ReconciliationProgress decodes the same bits from ProgressPercentage, so the
					// two methods must agree.
					int progress = (addedItems.Count > 0 ? 0x1 : 0);
					progress |= (existingItems.Count > 0 ? 0x2 : 0);
					// Nothing is reported when nothing changed, which keeps the UI from refreshing
					// after a pass that found no differences.
					if (progress > 0)
					{
						_workerThread.ReportProgress(progress);
					}

                    if (_workerThread.CancellationPending)
                    {
                        e.Cancel = true;
                        break;
                    }
				}
				catch (Exception ex)
				{
					LogFile.LogLine("ReconcileFileIndex", "Error when reconsiling search index", ex);
				}
                Mediator.Instance.NotifyColleagues(MediatorTopic.WriteStatus,
                    new StatusMessageModel() { Message = "ReconcileFileIndex done.", Status = FENROZA.Common.Model.MessageStatus.File });

				// need to notify that this custom message is done.
                Mediator.Instance.NotifyColleagues(MediatorTopic.WriteStatus,
                    new StatusMessageModel() { Category = "filecrawler", Message = Localization.Foundation.Private.Common.Checkinglocalmediadone, Status = FENROZA.Common.Model.MessageStatus.Busy, Flags = MessageFlags.Stop });
				
                // need to clear out the  message.
                Mediator.Instance.NotifyColleagues(MediatorTopic.MessageViewerClear, null);
            }
			LogFile.LogLine("FileCrawler::ReconcileFileIndex() exit");
		}

        public void ProcessThumbnails(List<ContentItem> contentitems)
        {
            LogFile.LogLine("FileCrawler::ProcessThumbnails() enter");
            //Update the thumbnails for existing items
            foreach (var item in contentitems)
            {
                string thumbPath = item.LocalThumbnailPath;
                if (string.IsNullOrEmpty(thumbPath))
                {
                    // When an item has no thumbnail path yet, one is built from its database
                    // index, for example item 42 gives "42.jpeg" in ThumbnailPath.
                    thumbPath = Path.Combine(ThumbnailPath, item.IdxContentItems + ".jpeg");
                }

				if (!File.Exists(thumbPath))
                {
                    //Update Metadata for missing files.

                    try
                    {
                        FileType fileKind = MediaDbDAL.Instance.GetFileType(item.FileTypesIdx);
                        if (
                            fileKind.Name == PhotoFileTypeName
                            || (fileKind.Name == MusicFileTypeName)
                            || fileKind.Name == VideoFileTypeName)
                        {
                            WriteThumbnail(item, thumbPath);
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("FileCrawler::ProcessThumbnails threw {0}", ex);
                    }
                    // A missing thumbnail is either written or skipped, and the staleness check
                    // below is not run for it.
                    continue;
                }
                DateTime fileTime = File.GetLastWriteTime(item.Url);
                DateTime thumbTime = File.GetLastWriteTime(thumbPath);
                // WriteThumbnail stamps the thumbnail with the media file's write time, so a later
                // file time here means the media file changed after its thumbnail was made.
                if (fileTime > thumbTime)
                {
                    FileType fileKind = MediaDbDAL.Instance.GetFileType(item.FileTypesIdx);
                    if (fileKind.Name == PhotoFileTypeName || (fileKind.Name == MusicFileTypeName)
                        || fileKind.Name == VideoFileTypeName)
                    {
                        WriteThumbnail(item, thumbPath);
                        // save the changes
                        MediaDbDAL.Instance.UpdateThumbnails(new List<ContentItem>() { item });
                    }
                }
            }
            LogFile.LogLine("FileCrawler::ProcessThumbnails() done");
        }


        public void WriteThumbnail(ContentItem contentitem, string thumbfile)
		{
            BitmapSource bmpSource = _thumbnailCache.GetImage(contentitem.Url, _thumbnailWidth, true);
			// When the cache can return no image, nothing is written and LocalThumbnailPath is
			// left as it was.
			if (bmpSource == null) return;

            BitmapEncoder encoder = new JpegBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bmpSource));

            using (MemoryStream memoryStream = new MemoryStream())
			{
                encoder.Save(memoryStream);
				// ToArray still works on a closed MemoryStream, so closing it before copying out
				// the bytes is fine.
				memoryStream.Close();

				if (File.Exists(thumbfile))
				{
						File.Delete(thumbfile);
				}
				File.WriteAllBytes(thumbfile, memoryStream.ToArray());
				// Copying the source file's timestamp onto the thumbnail is what lets
				// ProcessThumbnails spot stale thumbnails later.
				File.SetLastWriteTime(thumbfile, File.GetLastWriteTime(contentitem.Url));
			}
            contentitem.LocalThumbnailPath = thumbfile;
		}



		/// <summary>
		/// Notify colleagues that progress has been made
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void ReconciliationProgress(Object sender, ProgressChangedEventArgs e)
		{
			bool wasAddSuccessful = ((e.ProgressPercentage & 0x1) == 0x1);
			bool wasDeleteSuccessful = ((e.ProgressPercentage & 0x2) == 0x2);
			Mediator.Instance.NotifyColleagues(MediatorTopic.VisualizerSearchCompleted, new Tuple<bool, bool>(wasAddSuccessful, wasDeleteSuccessful));
		}

		public bool ReadMP3Tag(String strFileName, ref String strArtist, ref String strAlbum)
		{
			// The ref arguments are changed only when a valid tag is found. Otherwise the caller's
			// values stay as they were.
			bool bReturn = false;

			// set the permanent objects
			try
			{
				// make a new FileStream on the new MP3
				FileStream fs = new FileStream(strFileName, FileMode.Open, FileAccess.Read);
				// An ID3v1 tag occupies the last 128 bytes of the file: "TAG", then a 30-byte
				// title at offset 3, a 30-byte artist at offset 33, and a 30-byte album at offset
				// 63.
				byte[] MP3Tag = new Byte[128];
				int BytesRead;

				// the stream is closed even when the seek throws on a file shorter than the tag
				using (fs)
				{
					// seek to the beginning of the TAG region
					fs.Seek(-128, SeekOrigin.End);

					// read in the ID3 TAG Header information
					BytesRead = fs.Read(MP3Tag, 0, 128);

					// close the filestream the resource is no longer needed
					fs.Close();
				}

				// make sure the MP3 tag is actually valid
				if (BytesRead >= 128)
				{
					Encoding latin1 = Encoding.GetEncoding("ISO-8859-1");
					String strTAG = latin1.GetString(MP3Tag, 0, 128);

					if (strTAG.Substring(0, 3) == "TAG")
					{
						// strip the information from the TAG header
						strArtist = strTAG.Substring(33, 30);
						String strNameValue = "Marlo";

						if (strArtist.StartsWith(strNameValue))
						{
							strArtist = strTAG.Substring(33, 30);
						}

						// Fill in NULL characters with a space, and trim trailing spaces
						strArtist = strArtist.Replace("\0", " ").Trim();

						strAlbum = strTAG.Substring(63, 30);
						strAlbum = strAlbum.Replace("\0", " ").Trim();

						bReturn = true;
					}
				}
			}
			catch (System.Exception)
			{
				bReturn = false;
			}
			// return the data
			return bReturn;
		}


		//Returns content items from the local search index
		private IList<ContentItem> GetFilesFromSearch()
		{
			LogFile.LogLine("FileCrawler::GetFilesFromSearch() enter");

			string connectionString = "Provider=Search.CollatorDSO.1;" +
				 "EXTENDED PROPERTIES=\"Application=Windows\";";

			OleDbConnection conn = new OleDbConnection(connectionString);
			conn.Open();
			//Build the where clause
            StringBuilder whereClause = new StringBuilder("\"System.ItemUrl\" LIKE 'file:%'");
            string selectClause = "System.ItemUrl, System.ItemNameDisplay, System.Size, System.DateModified, System.Music.AlbumArtist, System.Music.AlbumTitle, System.Music.Artist, System.Music.Genre, System.Keywords, System.Image.HorizontalSize, System.Media.Duration, System.FileAttributes";
 			string queryString = String.Format(
                "SELECT {0} from SYSTEMINDEX where {1}", selectClause, whereClause);
            OleDbCommand command = new OleDbCommand(queryString, conn);
			// A timeout of zero lets the query over the whole index run as long as it needs.
			command.CommandTimeout = 0;
			using (conn)
			using (command)
			using (OleDbDataReader dataReader = command.ExecuteReader())
			{
				var items = new List<ContentItem>();
				//Iterate the reader
				while (dataReader.Read())
				{
					//filter the url list
					Tuple<string, string, long> url = GetUrl(dataReader.GetString(0));
                    string fileAttributesString = dataReader.GetValue(11).ToString();
                    uint fileAttributes = uint.Parse(fileAttributesString);
                    // Only the hidden and system bits are kept, so items carrying either bit are
                    // skipped.
                    fileAttributes &= ((uint)FlagsAndAttributes.FILE_ATTRIBUTE_HIDDEN | (uint)FlagsAndAttributes.FILE_ATTRIBUTE_SYSTEM);
                    if ( url.Item3 != _noneFt && fileAttributes == 0 )
					{
						string itemname = dataReader.GetString(1);
						if (itemname != null && itemname.EndsWith(Path.GetExtension(url.Item1)))
						{
							// The extension is removed from the display name, so "song.mp3"
							// becomes "song".
							itemname = itemname.Substring(0, itemname.Length - (Path.GetExtension(url.Item1).Length));
						}
						decimal itemSize = (decimal)dataReader.GetValue(2);
                        DateTime updatedTime = dataReader.GetDateTime(3);

						string artist = null;
						if (dataReader.GetValue(4) is string)
						{
							artist = dataReader.GetValue(4) as String;
						}
						else if (dataReader.GetValue(4) is string[])
						{
							String[] artistArray = dataReader.GetValue(4) as string[];
							artist = artistArray[0];
						}
						string album = dataReader.GetValue(5) as string;
						string songArtist = null;
						if (dataReader.GetValue(6) is string)
						{
							songArtist = dataReader.GetValue(6) as String;
						}
						else if (dataReader.GetValue(6) is string[])
						{
							String[] songArtistArray = dataReader.GetValue(6) as string[];
							songArtist = songArtistArray[0];
						}

						// When there is no album artist, the song's artist (column 6) is used in
						// its place.
						if (string.IsNullOrEmpty(artist))
						{
							artist = songArtist;
						}


                        // The MP3 tag on disk is read only when the index gave neither an album
                        // nor an artist.
                        if ( Path.GetExtension(url.Item1).ToLower().Contains("mp3") && string.IsNullOrEmpty(album) && string.IsNullOrEmpty(artist))
						{
							ReadMP3Tag(url.Item1, ref artist, ref album);
						}

                        ContentItem item = DBHelpers.CreateContentItem(album, artist, itemname, 0, url.Item2, "", url.Item1, url.Item3, _providerIdx);

                        item.Size = (long)itemSize;

						string[] genreArray = dataReader.GetValue(7) as string[];
						if (genreArray != null)
						{
							if (!item.ExtendedProperties.ContainsKey("SYSTEM.MUSIC.GENRE"))
							{
                                item.ExtendedProperties.Add("SYSTEM.MUSIC.GENRE", genreArray[0]);
							}
						}

						string[] tagsArray = dataReader.GetValue(8) as string[];
						if (tagsArray != null)
						{
							item.Tags = String.Empty;
							foreach (var t in tagsArray)
							{
								item.Tags += t + ";";
							}
                            if (!item.ExtendedProperties.ContainsKey("SYSTEM.KEYWORDS"))
                            {
                                item.ExtendedProperties.Add("SYSTEM.KEYWORDS", item.Tags);
                            }
						}

                        item.IsRemote = 0;

						//Serialize the extended properties
						if (item.ExtendedProperties.Count > 0)
						{
							var serializer = new XmlSerializer(typeof(FENROZA.Common.Utility.SerializableDictionary<String, object>));

                            var sb = new StringBuilder();
                            serializer.Serialize(new StringWriter(sb), item.ExtendedProperties);
                            item.ExtendedPropertiesStore = sb.ToString();
						}

						//Add extended properities
						string imageWidthString = dataReader.GetValue(9).ToString();
						if (!string.IsNullOrEmpty(imageWidthString))
						{
							item.Width = long.Parse(imageWidthString);
						}

						string durationString = dataReader.GetValue(10).ToString();
						if (!string.IsNullOrEmpty(durationString))
						{
							double duration = 0;
							double.TryParse(durationString, out duration);
							// The index reports duration in 100-nanosecond units. Dividing by
							// 10,000,000 gives whole seconds, so 1,800,000,000 becomes 180.
							item.Duration = (long)(duration / 10000000);
						}

						items.Add(item);
					}
				}
				conn.Close();
				LogFile.LogLine("FileCrawler::GetFilesFromSearch() done");
				return items;
			}
		}



		//All of the content items we have
		private Dictionary<String, ContentItem> BuildExistingFileDictionary()
		{
			var ret = new Dictionary<String, ContentItem>();

            MediaDbDAL db = MediaDbDAL.Instance;
            IList<ContentItem> results = db.GetContentItems(d => d.ProviderName.Name == FileCrawler.FileCrawlerProviderName);

			foreach (ContentItem item in results)
			{
                // Temporary fix for when we have more than one item with the same url/name.
				if (!ret.ContainsKey(item.Url))
				{
					ret.Add(item.Url, item);
				}
				else
				{
                    // remove the item.
					FENROZA.BackEnd.MediaDB.MediaDbDAL.Instance.RemoveContentItem(item);
				}
			}
			return ret;
		}

		//Build a mapping of drive letters to drive types
		private Dictionary<string, DriveType> GetDriveTypes()
		{
			var ret = new Dictionary<string, DriveType>();
			DriveInfo[] drives = DriveInfo.GetDrives();
			foreach (DriveInfo d in drives)
			{
				// Roots are upper-cased so that GetUrl, which upper-cases the root it looks up,
				// matches regardless of the case of the drive letter.
				ret.Add(d.RootDirectory.FullName.ToUpper(), d.DriveType);
			}
			return ret;
		}

		//Get the URL or full file path of the item 
		private Tuple<string, string, long> GetUrl(string path)
		{
			var KindIdx = _noneFt;
			string fileUrl = string.Empty;
			string directoryUrl = string.Empty;

			try
			{
				int legacyOffset = 0;
				if (!string.IsNullOrEmpty(path)
					&& path.StartsWith("file:", System.StringComparison.CurrentCultureIgnoreCase))
				{
					// Only "file:" URLs are treated as local. Anything else gets the None kind and
					// empty paths.
					legacyOffset = 5;
				}

				//local file
				if (legacyOffset > 0)
				{
					path = path.Substring(legacyOffset);
					path = path.Replace('/', '\\');
					string root = Path.GetPathRoot(path);
					if (!string.IsNullOrEmpty(root))
					{
						root = root.ToUpper();
					}

					fileUrl = path;
					directoryUrl = Path.GetDirectoryName(path);

					// Files on drives that are not fixed, or on drives missing from the table
					// built at startup, get the None kind and are therefore left out.
					if (!_DriveTypes.ContainsKey(root) || _DriveTypes[root] != DriveType.Fixed)
					{
						KindIdx = _noneFt;
					}
					else
					{
						KindIdx = GetFileKindFromFileName(fileUrl);
					}
				}
				else
				{
					KindIdx = _noneFt;
				}
			}
			catch (Exception e)
			{
				LogFile.LogLine("GetURL", "Error getting URL", e);
			}

			return new Tuple<string, string, long>(fileUrl, directoryUrl, KindIdx);
		}

		//Get the file kind based on file name
		private long GetFileKindFromFileName(string filename)
		{
            return GetFileKindFromFileName(filename, false);
        }

        public long GetFileKindFromFileName(string filename, bool ignoreExcludes)
        {
			//Build the extension type dictionary if it isn't built
			if (_ExtensionTypeDictionary == null)
			{
				_ExtensionTypeDictionary = BuildExtensionTypeDictionary();
			}
			//Get the temporary path
			if (string.IsNullOrEmpty(_TempPath))
			{
				// The excluded folder paths are read once and cached in lower case, to match the
				// lower-cased directory being compared.
				_TempPath = Path.GetTempPath().ToLower();
			}
            if (string.IsNullOrEmpty(_AppDataPath))
            {
                _AppDataPath = System.Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData).ToLower();
            }
            if (string.IsNullOrEmpty(_ProgramDataPath))
            {
                _ProgramDataPath = Path.Combine( System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Lanletra\FusionMedia").ToLower();
            }

            long KindIdx = _noneFt;
			string ext = Path.GetExtension(filename).ToLower();
			string directory = Path.GetDirectoryName(filename).ToLower();
			if (_ExtensionTypeDictionary.ContainsKey(ext))
			{
				KindIdx = _ExtensionTypeDictionary[ext];
			}

            // Don't add items in the above folders.
			if (KindIdx != _noneFt && !ignoreExcludes)
			{
				// Matching is by prefix on lower-cased strings, so any subfolder of the temp,
				// local app data or program data folders is excluded too.
				if (directory.StartsWith(_TempPath) || directory.StartsWith(_AppDataPath) || directory.StartsWith(_ProgramDataPath))
				{
					KindIdx = _noneFt;
				}
			}
			return KindIdx;
		}

		//Build a mapping of file extensions to file types
		private static Dictionary<string, long> BuildExtensionTypeDictionary()
		{
			var ret = new Dictionary<string, long>();
            AddExtensionsToDictionary(FENROZA.Common.Common.GetMusicExtensions(), MediaDbDAL.Instance.GetFileType(MusicFileTypeName), ret);
            AddExtensionsToDictionary(FENROZA.Common.Common.GetPhotoExtensions(), MediaDbDAL.Instance.GetFileType(PhotoFileTypeName), ret);
            AddExtensionsToDictionary(FENROZA.Common.Common.GetVideoExtensions(), MediaDbDAL.Instance.GetFileType(VideoFileTypeName), ret);
			return ret;
		}

		private static void AddExtensionsToDictionary(StringCollection stringCollection, FileType fileKind, Dictionary<string, long> dictionary)
		{
			foreach (var s in stringCollection)
			{
				if (!String.IsNullOrEmpty(s))
				{
					string loweredS = s.ToLower();
					// When an extension appears in more than one list, the first one wins: music,
					// then photo, then video, in the order BuildExtensionTypeDictionary adds them.
					if (!dictionary.ContainsKey(loweredS))
					{
                        dictionary.Add(loweredS, fileKind.IdxFileTypes);
					}
					else
					{
						LogFile.LogLine("ContentItem::BuildExtensionTypeDictionary", string.Format("Duplicate extension found({0}, skipping.", s));
					}
				}
				else
				{
					LogFile.LogLine("ContentItem::BuildExtensionTypeDictionary", "Empty extension found. Skipping");
				}
			}
		}

		public void Dispose()
		{
			// Cancellation is requested first, then the worker is woken through the semaphore so
			// it sees CancellationPending at once instead of waiting out the timeout.
			_workerThread.CancelAsync();
			SignalFileCrawler();
			_workerThread.Dispose();
		}

        #endregion Private Methods

        #region Enums
        /// <summary>
        /// The values match the Win32 file attribute and flag bits. Only the hidden and system bits
        /// are used here, to filter index results.
        /// </summary>
        public enum FlagsAndAttributes : uint
        {
            /// <summary>
            /// A file that is read-only. Applications can read the file, but cannot write to it or delete it. This attribute is not honored on directories. For more information, see "You cannot view or change the Read-only or the System attributes of folders in Windows Server 2003, in Windows XP, in Windows Vista or in Windows 7".
            /// </summary>
            FILE_ATTRIBUTE_READONLY = 0x00000001,
            /// <summary>
            /// The file or directory is hidden. It is not included in an ordinary directory listing.
            /// </summary>
            FILE_ATTRIBUTE_HIDDEN = 0x00000002,
            /// <summary>
            /// A file or directory that the operating system uses a part of, or uses exclusively.
            /// </summary>
            FILE_ATTRIBUTE_SYSTEM = 0x00000004,
            /// <summary>
            /// A file or directory that is an archive file or directory. Applications typically use this attribute to mark files for backup or removal.
            /// </summary>
            FILE_ATTRIBUTES_ARCHIVE = 0x00000020,
            /// <summary>
            /// A file that does not have other attributes set. This attribute is valid only when used alone.
            /// </summary>
            FILE_ATTRIBUTE_NORMAL = 0x00000080,
            /// <summary>
            /// A file that is being used for temporary storage. File systems avoid writing data back to mass storage if sufficient cache memory is available, because typically, an application deletes a temporary file after the handle is closed. In that scenario, the system can entirely avoid writing the data. Otherwise, the data is written after the handle is closed.
            /// </summary>
            FILE_ATTRIBUTE_TEMPORARY = 0x00000100,
            /// <summary>
            /// Write operations will not go through any intermediate cache, they will go directly to disk.
            /// </summary>
            FILE_FLAG_WRITE_THROUGH = 0x80000000,
            /// <summary>
            /// The data of the file is not available immediately; it has been moved to offline storage.
            /// </summary>
            FILE_ATTRIBUTE_OFFLINE = 0x00001000,
            /// <summary>
            /// Normal reparse point processing will not occur; CreateFile will attempt to open the reparse point. When a file is opened, a file handle is returned, whether or not the filter that controls the reparse point is operational.
            /// This flag cannot be used with the CREATE_ALWAYS flag.
            /// If the file is not a reparse point, then this flag is ignored.
            /// </summary>
            FILE_FLAG_OPEN_REPARSE_POINT = 0x00200000,
            /// <summary>
            /// The file data is requested, but it should continue to be located in remote storage. It should not be transported back to local storage. This flag is for use by remote storage systems.
            /// </summary>
            FILE_FLAG_OPEN_NO_CALL = 0x00100000,
            /// <summary>
            /// Access is intended to be sequential from beginning to end.
            /// </summary>
            FILE_FLAG_SEQUENTIAL_SCAN = 0x08000000,
            /// <summary>
            /// Access is intended to be random.
            /// </summary>
            FILE_FLAG_RANDOM_ACCESS = 0x10000000,
            /// <summary>
            /// No Buffering: The file content should not be cached.
            /// </summary>
            FILE_FLAG_NO_BUFFERING = 0x20000000,
            /// <summary>
            /// The file is to be accessed according to POSIX rules.
            /// </summary>
            FILE_FLAG_POSIX_SEMANTICS = 0x01000000,
            /// <summary>
            /// Specifying DELETE flag will automatically cause a file to be deleted when use count reaches zero. One can delete a file by specifying this flag and closing the handle only.
            /// </summary>
            FILE_FLAG_DELETE_ON = 0x04000000,
            /// <summary>
            /// The file is being performed asynchronously.
            /// </summary>
            FILE_FLAG_OVERLAPPED = 0x40000000,
        }

        #endregion
    }
}

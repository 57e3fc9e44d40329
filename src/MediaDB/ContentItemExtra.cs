/*
 * Adds behaviour to ContentItem that isn't stored in columns. The first piece is a FileKind taken
 * from the file type's name and cached per FileTypesIdx in a static dictionary shared by all
 * items. The label, default thumbnail path and default image are then chosen from that kind. The
 * code also parses group names out of ExtraInfo, lazily turns the ExtendedPropertiesStore XML into
 * a dictionary, loads a thumbnail image from LocalThumbnailPath and resolves an owner's alias. The
 * static constructor loads and freezes the default images before any item is used, and the two
 * Send methods raise the change events the property setters rely on.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using FENROZA.BackEnd.FileCrawling;
using FENROZA.Common.Utility;
using System.Data.Linq.Mapping;
using System.Data.Linq;
using System.ComponentModel;
using FENROZA.Localization.Foundation.Private;

namespace FENROZA.BackEnd.MediaDB
{
    public partial class ContentItem
    {
        /// <summary>
        /// Shared across all items and threads and keyed by FileTypesIdx, so every item with the
        /// same key gets the kind first computed for it, None included.
        /// </summary>
        private static ConcurrentDictionary<long, FileKind> _FileKindDictionary = new ConcurrentDictionary<long, FileKind>();
        public FileKind FileKind
        {
            get
            {
                // None is the result when FileType is null, when its name matches no case, or when
                // anything throws.
                FileKind kind = FileKind.None;

                try
                {
                    // The hit path takes no lock and never reads FileType, so it doesn't load the
                    // parent row.
                    if (_FileKindDictionary.ContainsKey(FileTypesIdx))
                    {
                        kind = _FileKindDictionary[_FileTypesIdx];
                    }
                    else
                    {
                        // A miss takes the lock, and the key is checked again inside it so two
                        // threads missing together add the entry once. The dictionary is concurrent,
                        // so the reads outside the lock are safe while an entry is added.
                        lock (_FileKindDictionary)
                        {
                            if (_FileKindDictionary.ContainsKey(FileTypesIdx))
                            {
                                kind = _FileKindDictionary[_FileTypesIdx];
                            }
                            else
                            {
                                // Reading FileType may load the parent row; a null parent leaves
                                // the kind as None, and that None is cached for this key.
                                if (this.FileType != null)
                                {
                                    // Names are matched exactly and case-sensitively; any other
                                    // name, such as "music", gives None.
                                    switch (this.FileType.Name)
                                    {
                                        case "LiveTV":
                                            kind = FileKind.LiveTV;
                                            break;
                                        case "Music":
                                            kind = FileKind.Music;
                                            break;
                                        case "Photo":
                                            kind = FileKind.Photo;
                                            break;
                                        case "Task":
                                            kind = FileKind.Task;
                                            break;
                                        case "Video":
                                            kind = FileKind.Video;
                                            break;
                                        case "Web":
                                            kind = FileKind.Web;
                                            break;
                                        case "Social":
                                            kind = FileKind.Social;
                                            break;
                                        case "SocialApp":
                                            kind = FileKind.SocialApp;
                                            break;
                                    }
                                }
                                // The result is stored even when it is None, so later reads for
                                // this key skip the switch.
                                _FileKindDictionary.TryAdd(_FileTypesIdx, kind);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any exception, including one raised while loading FileType, is written to
                    // the console, and the kind falls back to None without being cached.
                    Console.WriteLine("ContentItem::FileKind threw {0}", ex.Message);
                    kind = FileKind.None;
                }
                return kind;
            }
            set
            {
                // With no parent, a new FileType is created and assigned, which sets FileTypesIdx
                // from the new object's IdxFileTypes.
                if (this.FileType == null)
                {
                    this.FileType = new FileType();
                }

                // Writes the enum name, e.g. FileKind.Music becomes "Music", the same text the
                // getter's switch maps back.
                this.FileType.Name = value.ToString();
            }
        }


        public string FileKey
        {
            get
            {
                // Music, Photo, Social, Video and Web get a localized label; every other kind,
                // such as LiveTV or None, gets an empty string.
                switch (this.FileKind)
                {
                    case FileKind.Music:
                        return FENROZA.Localization.Foundation.Private.Common.MyMusic;
                    case FileKind.Photo:
                        return FENROZA.Localization.Foundation.Private.Common.MyPhotos;
                    case FileKind.Social:
                        return FENROZA.Localization.Foundation.Private.Common.SocialAlerts;
                    case FileKind.Video:
                        return FENROZA.Localization.Foundation.Private.Common.MyVideos;
                    case FileKind.Web:
                        return FENROZA.Localization.Foundation.Private.Common.WebSites;

                    default:
                        return "";
                }
            }
        }

       

        public IList<string> GetGroups()
        {
            List<string> groups = new List<string>();
            // The lazy .*? stops at the first closing bracket, and IgnoreCase lets [Group=...]
            // match as well.
            Regex rgx = new Regex(@"\[group=.*?\]", RegexOptions.IgnoreCase);

            if (this.ExtraInfo != null)
            {
                // Example: ExtraInfo "[group=Family] x [Group=Trip]" yields Family then Trip, in
                // the order they appear; a null ExtraInfo gives an empty list.
                foreach (var input in rgx.Matches(this.ExtraInfo))
                {
                    // Drops the brackets and splits on '='; "[group=]" adds an empty name, while
                    // "[group=a=b]" splits into three parts and is skipped.
                    var split = input.ToString().Substring(1, input.ToString().Length - 2).Split(new char[] { '=' });
                    if (split.Length == 2)
                    {
                        groups.Add(split[1]);
                    }
                }
            }

            return groups;
        }

        #region Social
        /// <summary>
        /// Not mapped to a column, so the comment lives only in memory; the setter raises
        /// PropertyChanged but not PropertyChanging.
        /// </summary>
        public string _comment = null;
        public string Comment
        {
            get
            {
                return _comment;
            }
            set
            {
                if (value != _comment)
                {
                    this._comment = value;
                    this.SendPropertyChanged("Comment");
                }
            }
        }

        /// <summary>
        /// These are public statics, so changing them changes the font sizes for every item.
        /// </summary>
        public static int Thumbnail_SocialMinFontSize = 14;
        public static int Thumbnail_SocialMaxFontSize = 18;
        public int ThumbnailSocialFontSize
        {
            get
            {
                // Uses the length of the decoded DisplayName, which must be non-null here. With
                // the default bounds, 100 characters give 18, 200 give (14 + 18) / 2 = 16, and 300
                // give 14.
                int messageLen = DisplayName.Length;
                if (messageLen < 140)
                {
                    return Thumbnail_SocialMaxFontSize;
                }
                else if (messageLen < 256)
                {
                    return (Thumbnail_SocialMinFontSize + Thumbnail_SocialMaxFontSize) / 2;
                }
                else
                {
                    return Thumbnail_SocialMinFontSize;
                }
            }
        }
        #endregion

        #region Extended Properties

        //the extended properties dictionary, contains key, value pairs for various fields, all the extended fields will be save n this dictionary in its xml format
        [NonSerialized]
        private SerializableDictionary<string,object> _ExtendedProperties = null;
        public SerializableDictionary<string,object> ExtendedProperties
        {
            get
            {
                // Built once per item and cached; this getter doesn't reread
                // ExtendedPropertiesStore after that.
                if (this._ExtendedProperties == null)
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(SerializableDictionary<string,object>));
                    // With no stored XML, the empty dictionary is serialized straight into the
                    // backing field, bypassing the setter, so no change events are raised.
                    if (this._ExtendedPropertiesStore == null)
                    {
                        this._ExtendedProperties = new SerializableDictionary<string,object>();
                        StringBuilder stringBuilder = new StringBuilder();
                        StringWriter stringWriter = new StringWriter(stringBuilder);
                        serializer.Serialize(stringWriter, this._ExtendedProperties);
                        this._ExtendedPropertiesStore = stringBuilder.ToString();
                    }
                    else
                    {
                        try
                        {
                            // Reads the XML through the public property, which returns the stored
                            // text unchanged.
                            this._ExtendedProperties = ((SerializableDictionary<string,object>)serializer.Deserialize(new StringReader(this.ExtendedPropertiesStore)));
                        }
                        catch (Exception e)
                        {
                            // Unreadable XML is logged and replaced by an empty dictionary; the
                            // store keeps the original text.
                            LogFile.LogLine("ExtendedPropertiesStore", "deserialization threw", e);
                            this._ExtendedProperties = new SerializableDictionary<string,object>();
                        }
                    }
                }
                return this._ExtendedProperties;
            }
        }
        #endregion

        #region Default thumbnails
        /// <summary>
        /// Shared by all items; each is set once and frozen in the static constructor.
        /// </summary>
        [NonSerialized]
        static private System.Windows.Media.ImageSource _DefaultUnknownThumbnail = null;
        [NonSerialized]
        static private System.Windows.Media.ImageSource _DefaultWebThumbnail = null;
        [NonSerialized]
        static private System.Windows.Media.ImageSource _DefaultPhotoThumbnail = null;
        [NonSerialized]
        static private System.Windows.Media.ImageSource _DefaultVideoThumbnail = null;
        [NonSerialized]
        static private System.Windows.Media.ImageSource _DefaultMusicThumbnail = null;
        #endregion
        
        
        [NonSerialized]
        private System.Windows.Media.ImageSource _thumbnail = null;

        private ReplyOperation _replyOperation;
        public ReplyOperation ReplyOperation
        {
            get
            {
                return _replyOperation;
            }

            set
            {
                _replyOperation = value;
            }
        }

        public System.Drawing.Bitmap GetSocialBitmap()
        {
            // The file is named after the item's key, e.g. item 42 maps to 42.jpeg under
            // FileCrawler.ThumbnailPath.
            string thumbnailFile = Path.Combine(FileCrawler.ThumbnailPath, this.IdxContentItems + ".jpeg");
            System.Drawing.Bitmap img = null;
            // Returns null when the file is missing; otherwise the caller owns the new Bitmap and
            // should dispose it.
            if (File.Exists(thumbnailFile))
            {
                img = new System.Drawing.Bitmap(thumbnailFile);
            }

            return img;
        }


        #region Common Interface
        public override string ToString()
        {
            // Returns the decoded DisplayName.
            return this.DisplayName;
        }

        /// <summary>
        /// Compares only the raw Url text, case-sensitively; null or a non-ContentItem gives false.
        /// This is a separate method and leaves Equals and GetHashCode as they are.
        /// </summary>
        public bool IsEqual(object obj)
        {
            ContentItem other = obj as ContentItem;
            return other != null && this._Url == other._Url;
        }


        /// <summary>
        /// Display owner reads from alias table and return the alias
        /// </summary>
        public string DisplayOwner
        {
            get
            {
                // Fetches the alias list on every read and takes the first entry whose Owner
                // equals this item's Owner.
                var alias = from d in MediaDbDAL.Instance.GetAlises() where d.Owner == Owner select d.Alias;

                // Falls back to Owner when no alias matches or when the matching alias is null.
                return alias.FirstOrDefault() ?? this.Owner;
            }
        }

        public string DefaultThumbnailPath
        {
            get
            {
                // Same kind-to-image grouping as the default images in Thumbnail; other kinds use
                // the application logo.
                switch (this.FileKind)
                {
                    case FileKind.Music:
                        return "Resources/MusicFileThumbnail.png";
                    case FileKind.Photo:
                        return "Resources/PhotoFileThumbnail.png";
                    case FileKind.Video:
                        return "Resources/VideoFileThumbnail.png";
                    case FileKind.Web:
                        return "Resources/WebFileThumbnail.png";
                    default:
                        return "Resources/AppLogo.png";
                }
            }
        }
        #endregion

        #region Properties

        public System.Windows.Media.ImageSource Thumbnail
        {
            get
            {
              
                    // A path that is set but whose file is missing falls through to the kind's
                    // default image.
                    if (LocalThumbnailPath != null && File.Exists(LocalThumbnailPath))
                    {
                        try
                        {
                            var bitmap = new System.Windows.Media.Imaging.BitmapImage();
                            bitmap.BeginInit();
                            // Uri needs an absolute path; a relative one throws here and is caught
                            // below, which returns null rather than the default image.
                            bitmap.UriSource = new Uri(this.LocalThumbnailPath);
                            // OnLoad reads the whole image during EndInit, so the file isn't held
                            // open afterwards; Freeze makes the bitmap read-only and usable from
                            // other threads.
                            bitmap.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                            bitmap.EndInit();
                            bitmap.Freeze();
                            return bitmap;
                        }
                        catch (Exception ex)
                        {
                            // A load failure returns null, not the default image.
                            LogFile.LogLine("ContentItemExtension", "Exception in loading thumbnail", ex);
                            return null;
                        }
                    }
                    else
                    {
                        switch (this.FileKind)
                        {
                            case FileKind.Music:
                                return _DefaultMusicThumbnail;
                            case FileKind.Photo:
                                return _DefaultPhotoThumbnail;
                            case FileKind.Video:
                                return _DefaultVideoThumbnail;
                            case FileKind.Web:
                                return _DefaultWebThumbnail;
                            default:
                                return _DefaultUnknownThumbnail;
                        }
                    }
           }
            set
            {
                if (value != this._thumbnail)
                {
                    this._thumbnail = value;
                    this.SendPropertyChanged("Thumbnail");
                }
            }
        }
        #endregion

        static ContentItem()
        {
            

            // Pack URIs load images embedded as resources in the application's component assembly;
            // freezing each one lets every item and thread share a single instance.
            _DefaultPhotoThumbnail = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/FusionMedia;component/Resources/PhotoFileThumbnail.png"));
            _DefaultPhotoThumbnail.Freeze();

            _DefaultVideoThumbnail = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/FusionMedia;component/Resources/VideoFileThumbnail.png"));
            _DefaultVideoThumbnail.Freeze();

            _DefaultMusicThumbnail = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/FusionMedia;component/Resources/MusicFileThumbnail.png"));
            _DefaultMusicThumbnail.Freeze();

            _DefaultWebThumbnail = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/FusionMedia;component/Resources/WebFileThumbnail.png"));
            _DefaultWebThumbnail.Freeze();

            _DefaultUnknownThumbnail = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/FusionMedia;component/Resources/AppLogo.png"));
            _DefaultUnknownThumbnail.Freeze();
        }


        /// <summary>
        /// One shared instance with an empty name, so PropertyChanging listeners learn that
        /// something is changing but not which property.
        /// </summary>
        private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);

        protected virtual void SendPropertyChanging()
        {
            if ((this.PropertyChanging != null))
            {
                this.PropertyChanging(this, emptyChangingEventArgs);
            }
        }

        protected virtual void SendPropertyChanged(String propertyName)
        {
            if ((this.PropertyChanged != null))
            {
                // Each call creates new args carrying the name of the property that changed.
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}

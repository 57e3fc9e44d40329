namespace FENROZA.BackEnd.MediaDB
{
    using FENROZA.Common.Utility;
    using System;
    using System.Collections.Generic;

    using System.Data.Linq;
    using System.Data.Linq.Mapping;
    using System.Runtime.CompilerServices;
    using System.Xml.Serialization;
    using System.ComponentModel;

    [Table(Name="ContentItems")]
    public partial class ContentItem : INotifyPropertyChanging, INotifyPropertyChanged
    {
//----------------------

        #region extensions

        private long _IdxContentItems;
        private string _DisplayName;
        private long _FileTypesIdx;
        private long _ProvidersIdx;
        private long? _Size;
        private System.DateTime _ModifiedTime;
        private string _Location;
        private string _Url;
        private string _RemoteUrl;
        private string _Owner;
        private string _Artist;
        private string _Album;
        private string _MediaID;
        private string _LocalThumbnailPath;
        private string _RemoteThumbnailPath;
        private string _Tags;
        private string _ExtendedPropertiesStore;
        private string _ExtraInfo;
        /// <summary>
        /// _IsRemote, _Streamable and _FileCached are nullable TinyInt columns, so null (no value
        /// in the row) is kept apart from 0.
        /// </summary>
        private byte? _IsRemote;
        private byte? _Streamable;
        private long? _Duration;
        private long? _Width;
        private byte? _FileCached;
        private long? _ItemTypeIdx;
        private bool _IsFavorite;
        /// <summary>
        /// _RecentItems is the many side of the ContentItem_RecentItem association; _FileType and
        /// _ProviderName hold the single parent rows and report whether they have been loaded or
        /// assigned.
        /// </summary>
        private EntitySet<RecentItem> _RecentItems;
        private EntityRef<FileType> _FileType;
        private EntityRef<ProviderName> _ProviderName;

        /// <summary>
        /// Raised after a value has changed, carrying that property's name.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised before a value changes; the shared args carry an empty property name rather than
        /// the name of the property.
        /// </summary>
        public event PropertyChangingEventHandler PropertyChanging;

        #endregion

//----------------------

        public ContentItem()
        {
            // The set is built with both callbacks, so adding or removing a RecentItem through the
            // set runs attach_RecentItems or detach_RecentItems and updates that item's
            // ContentItem reference.
            this._RecentItems = new EntitySet<RecentItem>(new Action<RecentItem>(this.attach_RecentItems), new Action<RecentItem>(this.detach_RecentItems));
            // A default EntityRef holds no entity and reports HasLoadedOrAssignedValue as false,
            // so FileTypesIdx and ProvidersIdx can be set directly until a reference is loaded or
            // assigned.
            this._FileType = default(EntityRef<FileType>);
            this._ProviderName = default(EntityRef<ProviderName>);
        }

        private static string DecodeEncodedNonAsciiCharacters(string value)
        {
            // Four hex digits give at most 0xFFFF, so the cast to char can't overflow; two escapes
            // that form a surrogate pair yield the two halves in order.
            return value == null ? null : System.Text.RegularExpressions.Regex.Replace(value, @"\\u(?<Value>[a-fA-F0-9]{4})", m => ((char)int.Parse(m.Groups["Value"].Value, System.Globalization.NumberStyles.HexNumber)).ToString());
        }

        /// <summary>
        /// Runs when an item is added to RecentItems; it raises PropertyChanging on this item
        /// first, then points the child at this row.
        /// </summary>
        private void attach_RecentItems(RecentItem entity)
        {
            this.SendPropertyChanging();
            entity.ContentItem = this;
        }

        /// <summary>
        /// Runs on removal; clearing the child's ContentItem leaves it without a parent.
        /// </summary>
        private void detach_RecentItems(RecentItem entity)
        {
            this.SendPropertyChanging();
            entity.ContentItem = null;
        }

        /// <summary>
        /// Identity primary key filled in by the database; AutoSync.OnInsert makes LINQ to SQL copy
        /// the generated value back into this property after the insert.
        /// </summary>
        [Column(Storage = "_IdxContentItems", AutoSync = AutoSync.OnInsert, DbType = "BigInt NOT NULL IDENTITY", IsPrimaryKey = true, IsDbGenerated = true)]
        public long IdxContentItems
        {
            get
            {
                return this._IdxContentItems;
            }
            set
            {
                // Every setter compares first, so assigning the current value raises no events and
                // doesn't mark the item changed.
                if (this._IdxContentItems != value)
                {
                    // Every setter keeps this order (Changing, write, Changed), so a listener
                    // handling Changing still sees the old value in the field.
                    this.SendPropertyChanging();
                    this._IdxContentItems = value;
                    this.SendPropertyChanged("IdxContentItems");
                }
            }
        }

        /// <summary>
        /// The column is declared NOT NULL, but the setter itself accepts null without checking.
        /// </summary>
        [Column(Storage = "_DisplayName", DbType = "NVarChar(4000) NOT NULL", CanBeNull = false)]
        public string DisplayName
        {
            get
            {
                // Decodes on every read; nothing is cached.
                return DecodeEncodedNonAsciiCharacters(this._DisplayName);
            }
            set
            {
                if (this._DisplayName != value)
                {
                    this.SendPropertyChanging();
                    this._DisplayName = value;
                    this.SendPropertyChanged("DisplayName");
                }
            }
        }

        [Column(Storage = "_FileTypesIdx", DbType = "BigInt NOT NULL")]
        public long FileTypesIdx
        {
            get
            {
                return this._FileTypesIdx;
            }
            set
            {
                if (this._FileTypesIdx != value)
                {
                    // Once FileType has been loaded or assigned, the key can only change by
                    // assigning FileType; a direct change throws
                    // ForeignKeyReferenceAlreadyHasValueException, so the key and the reference
                    // can't disagree.
                    if (this._FileType.HasLoadedOrAssignedValue)
                    {
                        throw new ForeignKeyReferenceAlreadyHasValueException();
                    }
                    this.SendPropertyChanging();
                    this._FileTypesIdx = value;
                    this.SendPropertyChanged("FileTypesIdx");
                }
            }
        }

        [Column(Storage = "_ProvidersIdx", DbType = "BigInt NOT NULL")]
        public long ProvidersIdx
        {
            get
            {
                return this._ProvidersIdx;
            }
            set
            {
                if (this._ProvidersIdx != value)
                {
                    // Same rule as FileTypesIdx: once ProviderName is loaded or assigned, change
                    // the provider through that property instead.
                    if (this._ProviderName.HasLoadedOrAssignedValue)
                    {
                        throw new ForeignKeyReferenceAlreadyHasValueException();
                    }
                    this.SendPropertyChanging();
                    this._ProvidersIdx = value;
                    this.SendPropertyChanged("ProvidersIdx");
                }
            }
        }

        [Column(Storage = "_Size", DbType = "BigInt")]
        public long? Size
        {
            get
            {
                return this._Size;
            }
            set
            {
                // Nullable values are compared by value and by HasValue together, so null and 0
                // count as different: going from null to 0 gives 0 == 0, but HasValue goes from
                // false to true, which raises the events.
                if ((this._Size.GetValueOrDefault() != value.GetValueOrDefault()) || (this._Size.HasValue != value.HasValue))
                {
                    this.SendPropertyChanging();
                    this._Size = value;
                    this.SendPropertyChanged("Size");
                }
            }
        }

        /// <summary>
        /// Non-nullable DateTime, so an item that was never given a time holds DateTime.MinValue.
        /// </summary>
        [Column(Storage = "_ModifiedTime", DbType = "DateTime NOT NULL")]
        public DateTime ModifiedTime
        {
            get
            {
                return this._ModifiedTime;
            }
            set
            {
                if (this._ModifiedTime != value)
                {
                    this.SendPropertyChanging();
                    this._ModifiedTime = value;
                    this.SendPropertyChanged("ModifiedTime");
                }
            }
        }

        /// <summary>
        /// The column holds up to 260 characters; the setter doesn't check the length.
        /// </summary>
        [Column(Storage = "_Location", DbType = "NVarChar(260) NOT NULL", CanBeNull = false)]
        public string Location
        {
            get
            {
                return this._Location;
            }
            set
            {
                if (this._Location != value)
                {
                    this.SendPropertyChanging();
                    this._Location = value;
                    this.SendPropertyChanged("Location");
                }
            }
        }

        /// <summary>
        /// Url is the only value IsEqual compares when matching two items.
        /// </summary>
        [Column(Storage = "_Url", DbType = "NVarChar(4000) NOT NULL", CanBeNull = false)]
        public string Url
        {
            get
            {
                return this._Url;
            }
            set
            {
                if (this._Url != value)
                {
                    this.SendPropertyChanging();
                    this._Url = value;
                    this.SendPropertyChanged("Url");
                }
            }
        }

        [Column(Storage = "_RemoteUrl", DbType = "NVarChar(4000)")]
        public string RemoteUrl
        {
            get
            {
                return this._RemoteUrl;
            }
            set
            {
                if (this._RemoteUrl != value)
                {
                    this.SendPropertyChanging();
                    this._RemoteUrl = value;
                    this.SendPropertyChanged("RemoteUrl");
                }
            }
        }

        [Column(Storage = "_Owner", DbType = "NVarChar(128) NOT NULL", CanBeNull = false)]
        public string Owner
        {
            get
            {
                // Owner is decoded like DisplayName, so DisplayOwner's alias lookup compares
                // against the decoded text.
                return DecodeEncodedNonAsciiCharacters(this._Owner);
            }
            set
            {
                // As with DisplayName, this compares against the raw stored text, not the decoded
                // one.
                if (this._Owner != value)
                {
                    this.SendPropertyChanging();
                    this._Owner = value;
                    this.SendPropertyChanged("Owner");
                }
            }
        }

        [Column(Storage = "_Artist", DbType = "NVarChar(128)")]
        public string Artist
        {
            get
            {
                return this._Artist;
            }
            set
            {
                if (this._Artist != value)
                {
                    this.SendPropertyChanging();
                    this._Artist = value;
                    this.SendPropertyChanged("Artist");
                }
            }
        }

        [Column(Storage = "_Album", DbType = "NVarChar(128)")]
        public string Album
        {
            get
            {
                return this._Album;
            }
            set
            {
                if (this._Album != value)
                {
                    this.SendPropertyChanging();
                    this._Album = value;
                    this.SendPropertyChanged("Album");
                }
            }
        }

        [Column(Storage = "_MediaID", DbType = "NVarChar(128)")]
        public string MediaID
        {
            get
            {
                return this._MediaID;
            }
            set
            {
                if (this._MediaID != value)
                {
                    this.SendPropertyChanging();
                    this._MediaID = value;
                    this.SendPropertyChanged("MediaID");
                }
            }
        }

        [Column(Storage = "_LocalThumbnailPath", DbType = "NVarChar(260)")]
        public string LocalThumbnailPath
        {
            get
            {
                return this._LocalThumbnailPath;
            }
            set
            {
                if (this._LocalThumbnailPath != value)
                {
                    this.SendPropertyChanging();
                    this._LocalThumbnailPath = value;
                    this.SendPropertyChanged("LocalThumbnailPath");
                }
            }
        }

        [Column(Storage = "_RemoteThumbnailPath", DbType = "NVarChar(260)")]
        public string RemoteThumbnailPath
        {
            get
            {
                return this._RemoteThumbnailPath;
            }
            set
            {
                if (this._RemoteThumbnailPath != value)
                {
                    this.SendPropertyChanging();
                    this._RemoteThumbnailPath = value;
                    this.SendPropertyChanged("RemoteThumbnailPath");
                }
            }
        }

        [Column(Storage = "_Tags", DbType = "NVarChar(260)")]
        public string Tags
        {
            get
            {
                return this._Tags;
            }
            set
            {
                if (this._Tags != value)
                {
                    this.SendPropertyChanging();
                    this._Tags = value;
                    this.SendPropertyChanged("Tags");
                }
            }
        }

        /// <summary>
        /// Holds the XML form of ExtendedProperties; that getter fills this field when it is null
        /// and otherwise parses it.
        /// </summary>
        [Column(Storage = "_ExtendedPropertiesStore", DbType = "NVarChar(4000)")]
        public string ExtendedPropertiesStore
        {
            get
            {
                return this._ExtendedPropertiesStore;
            }
            set
            {
                if (this._ExtendedPropertiesStore != value)
                {
                    this.SendPropertyChanging();
                    this._ExtendedPropertiesStore = value;
                    this.SendPropertyChanged("ExtendedPropertiesStore");
                }
            }
        }

        [Column(Storage = "_ExtraInfo", DbType = "NVarChar(260)")]
        public string ExtraInfo
        {
            get
            {
                return this._ExtraInfo;
            }
            set
            {
                if (this._ExtraInfo != value)
                {
                    this.SendPropertyChanging();
                    this._ExtraInfo = value;
                    this.SendPropertyChanged("ExtraInfo");
                }
            }
        }

        [Column(Storage = "_IsRemote", DbType = "TinyInt")]
        public byte? IsRemote
        {
            get
            {
                return this._IsRemote;
            }
            set
            {
                if ((this._IsRemote.GetValueOrDefault() != value.GetValueOrDefault()) || (this._IsRemote.HasValue != value.HasValue))
                {
                    this.SendPropertyChanging();
                    this._IsRemote = value;
                    this.SendPropertyChanged("IsRemote");
                }
            }
        }

        [Column(Storage = "_Streamable", DbType = "TinyInt")]
        public byte? Streamable
        {
            get
            {
                return this._Streamable;
            }
            set
            {
                if ((this._Streamable.GetValueOrDefault() != value.GetValueOrDefault()) || (this._Streamable.HasValue != value.HasValue))
                {
                    this.SendPropertyChanging();
                    this._Streamable = value;
                    this.SendPropertyChanged("Streamable");
                }
            }
        }

        [Column(Storage = "_Duration", DbType = "BigInt")]
        public long? Duration
        {
            get
            {
                return this._Duration;
            }
            set
            {
                if ((this._Duration.GetValueOrDefault() != value.GetValueOrDefault()) || (this._Duration.HasValue != value.HasValue))
                {
                    this.SendPropertyChanging();
                    this._Duration = value;
                    this.SendPropertyChanged("Duration");
                }
            }
        }

        [Column(Storage = "_Width", DbType = "BigInt")]
        public long? Width
        {
            get
            {
                return this._Width;
            }
            set
            {
                if ((this._Width.GetValueOrDefault() != value.GetValueOrDefault()) || (this._Width.HasValue != value.HasValue))
                {
                    this.SendPropertyChanging();
                    this._Width = value;
                    this.SendPropertyChanged("Width");
                }
            }
        }

        [Column(Storage = "_FileCached", DbType = "TinyInt")]
        public byte? FileCached
        {
            get
            {
                return this._FileCached;
            }
            set
            {
                if ((this._FileCached.GetValueOrDefault() != value.GetValueOrDefault()) || (this._FileCached.HasValue != value.HasValue))
                {
                    this.SendPropertyChanging();
                    this._FileCached = value;
                    this.SendPropertyChanged("FileCached");
                }
            }
        }

        [Column(Storage = "_ItemTypeIdx", DbType = "BigInt")]
        public long? ItemTypeIdx
        {
            get
            {
                return this._ItemTypeIdx;
            }
            set
            {
                if ((this._ItemTypeIdx.GetValueOrDefault() != value.GetValueOrDefault()) || (this._ItemTypeIdx.HasValue != value.HasValue))
                {
                    this.SendPropertyChanging();
                    this._ItemTypeIdx = value;
                    this.SendPropertyChanged("ItemTypeIdx");
                }
            }
        }

        /// <summary>
        /// Mapped to a TinyInt column but typed bool, unlike IsRemote and the other TinyInt flags,
        /// which are byte?.
        /// </summary>
        [Column(Storage = "_IsFavorite", DbType = "TinyInt")]
        public bool IsFavorite
        {
            get
            {
                return this._IsFavorite;
            }
            set
            {
                if (this._IsFavorite != value)
                {
                    this.SendPropertyChanging();
                    this._IsFavorite = value;
                    this.SendPropertyChanged("IsFavorite");
                }
            }
        }

        /// <summary>
        /// ThisKey IdxContentItems is matched against ContentItemsIdx on each RecentItem.
        /// </summary>
        [Association(Name = "ContentItem_RecentItem", Storage = "_RecentItems", ThisKey = "IdxContentItems", OtherKey = "ContentItemsIdx")]
        public EntitySet<RecentItem> RecentItems
        {
            get
            {
                return this._RecentItems;
            }
            set
            {
                // Assign refills the existing set from the given sequence rather than replacing
                // the field, so the attach and detach callbacks run for the items added and
                // removed.
                this._RecentItems.Assign(value);
            }
        }

        /// <summary>
        /// FileTypesIdx is the foreign key; DeleteOnNull means that clearing FileType and then
        /// submitting deletes this item instead of leaving a row without a parent.
        /// </summary>
        [Association(Name = "FileType_ContentItem", Storage = "_FileType", ThisKey = "FileTypesIdx", OtherKey = "IdxFileTypes", IsForeignKey = true, DeleteOnNull = true, DeleteRule = "CASCADE")]
        public FileType FileType
        {
            get
            {
                return this._FileType.Entity;
            }
            set
            {
                FileType entity = this._FileType.Entity;
                // The second test lets the first assignment through even when the value matches,
                // such as null on a never-loaded reference, so the reference becomes marked as
                // assigned.
                if ((entity != value) || !this._FileType.HasLoadedOrAssignedValue)
                {
                    this.SendPropertyChanging();
                    if (entity != null)
                    {
                        // The reference is cleared before the item is removed from the old
                        // parent's collection, so if that removal assigns FileType back to null,
                        // the re-entered setter sees no change and returns.
                        this._FileType.Entity = null;
                        entity.ContentItems.Remove(this);
                    }
                    this._FileType.Entity = value;
                    if (value != null)
                    {
                        value.ContentItems.Add(this);
                        // The key takes the parent's IdxFileTypes as it is at the moment of
                        // assignment.
                        this._FileTypesIdx = value.IdxFileTypes;
                    }
                    else
                    {
                        // Without a parent the key becomes 0.
                        this._FileTypesIdx = 0;
                    }
                    this.SendPropertyChanged("FileType");
                }
            }
        }

        /// <summary>
        /// Works like FileType: ProvidersIdx is copied from the assigned ProviderName's
        /// IdxProviderNames, set to 0 on null, and DeleteOnNull applies the same way.
        /// </summary>
        [Association(Name = "ProviderName_ContentItem", Storage = "_ProviderName", ThisKey = "ProvidersIdx", OtherKey = "IdxProviderNames", IsForeignKey = true, DeleteOnNull = true, DeleteRule = "CASCADE")]
        public ProviderName ProviderName
        {
            get
            {
                return this._ProviderName.Entity;
            }
            set
            {
                ProviderName entity = this._ProviderName.Entity;
                if ((entity != value) || !this._ProviderName.HasLoadedOrAssignedValue)
                {
                    this.SendPropertyChanging();
                    if (entity != null)
                    {
                        this._ProviderName.Entity = null;
                        entity.ContentItems.Remove(this);
                    }
                    this._ProviderName.Entity = value;
                    if (value != null)
                    {
                        value.ContentItems.Add(this);
                        this._ProvidersIdx = value.IdxProviderNames;
                    }
                    else
                    {
                        this._ProvidersIdx = 0;
                    }
                    this.SendPropertyChanged("ProviderName");
                }
            }
        }
    }
}

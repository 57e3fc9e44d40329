namespace FENROZA.BackEnd.MediaDB
{
    using System;
    using System.Data;
    using System.Data.Linq;
    using System.Data.Linq.Mapping;

    public partial class MediaDBDataContext : DataContext
    {
        private static MappingSource mappingSource = new AttributeMappingSource();

        public MediaDBDataContext(IDbConnection connection) : base(connection, mappingSource)
        {
        }

        public Table<ContentItem> ContentItems
        {
            get
            {
                return this.GetTable<ContentItem>();
            }
        }

        public Table<FileType> FileTypes
        {
            get
            {
                return this.GetTable<FileType>();
            }
        }

        public Table<ProviderName> ProviderNames
        {
            get
            {
                return this.GetTable<ProviderName>();
            }
        }

        public Table<GroupName> GroupNames
        {
            get
            {
                return this.GetTable<GroupName>();
            }
        }

        public Table<GroupEntry> GroupEntries
        {
            get
            {
                return this.GetTable<GroupEntry>();
            }
        }

        public Table<Aliase> Aliases
        {
            get
            {
                return this.GetTable<Aliase>();
            }
        }

        public Table<UploadEntry> UploadEntries
        {
            get
            {
                return this.GetTable<UploadEntry>();
            }
        }
    }

    [Table(Name = "FileTypes")]
    public partial class FileType
    {
        private long _IdxFileTypes;
        private string _Name;
        private EntitySet<ContentItem> _ContentItems = new EntitySet<ContentItem>();

        [Column(Storage = "_IdxFileTypes", AutoSync = AutoSync.OnInsert, DbType = "BigInt NOT NULL IDENTITY", IsPrimaryKey = true, IsDbGenerated = true)]
        public long IdxFileTypes
        {
            get { return this._IdxFileTypes; }
            set { this._IdxFileTypes = value; }
        }

        [Column(Storage = "_Name", DbType = "NVarChar(128) NOT NULL", CanBeNull = false)]
        public string Name
        {
            get { return this._Name; }
            set { this._Name = value; }
        }

        [Association(Name = "FileType_ContentItem", Storage = "_ContentItems", ThisKey = "IdxFileTypes", OtherKey = "FileTypesIdx")]
        public EntitySet<ContentItem> ContentItems
        {
            get { return this._ContentItems; }
            set { this._ContentItems.Assign(value); }
        }
    }

    [Table(Name = "ProviderNames")]
    public partial class ProviderName
    {
        private long _IdxProviderNames;
        private string _Name;
        private EntitySet<ContentItem> _ContentItems = new EntitySet<ContentItem>();

        [Column(Storage = "_IdxProviderNames", AutoSync = AutoSync.OnInsert, DbType = "BigInt NOT NULL IDENTITY", IsPrimaryKey = true, IsDbGenerated = true)]
        public long IdxProviderNames
        {
            get { return this._IdxProviderNames; }
            set { this._IdxProviderNames = value; }
        }

        [Column(Storage = "_Name", DbType = "NVarChar(128) NOT NULL", CanBeNull = false)]
        public string Name
        {
            get { return this._Name; }
            set { this._Name = value; }
        }

        [Association(Name = "ProviderName_ContentItem", Storage = "_ContentItems", ThisKey = "IdxProviderNames", OtherKey = "ProvidersIdx")]
        public EntitySet<ContentItem> ContentItems
        {
            get { return this._ContentItems; }
            set { this._ContentItems.Assign(value); }
        }
    }

    [Table(Name = "RecentItems")]
    public partial class RecentItem
    {
        private long _IdxRecentItems;
        private long _ContentItemsIdx;
        private EntityRef<ContentItem> _ContentItem;

        [Column(Storage = "_IdxRecentItems", AutoSync = AutoSync.OnInsert, DbType = "BigInt NOT NULL IDENTITY", IsPrimaryKey = true, IsDbGenerated = true)]
        public long IdxRecentItems
        {
            get { return this._IdxRecentItems; }
            set { this._IdxRecentItems = value; }
        }

        [Column(Storage = "_ContentItemsIdx", DbType = "BigInt NOT NULL")]
        public long ContentItemsIdx
        {
            get { return this._ContentItemsIdx; }
            set { this._ContentItemsIdx = value; }
        }

        [Association(Name = "ContentItem_RecentItem", Storage = "_ContentItem", ThisKey = "ContentItemsIdx", OtherKey = "IdxContentItems", IsForeignKey = true)]
        public ContentItem ContentItem
        {
            get { return this._ContentItem.Entity; }
            set { this._ContentItem.Entity = value; }
        }
    }

    [Table(Name = "GroupNames")]
    public partial class GroupName
    {
        private long _IdxGroupNames;
        private string _GroupName1;

        [Column(Storage = "_IdxGroupNames", AutoSync = AutoSync.OnInsert, DbType = "BigInt NOT NULL IDENTITY", IsPrimaryKey = true, IsDbGenerated = true)]
        public long IdxGroupNames
        {
            get { return this._IdxGroupNames; }
            set { this._IdxGroupNames = value; }
        }

        [Column(Name = "GroupName", Storage = "_GroupName1", DbType = "NVarChar(128) NOT NULL", CanBeNull = false)]
        public string GroupName1
        {
            get { return this._GroupName1; }
            set { this._GroupName1 = value; }
        }
    }

    [Table(Name = "GroupEntries")]
    public partial class GroupEntry
    {
        private long _IdxGroupEntries;
        private long _GroupNamesIdx;
        private string _Owner;

        [Column(Storage = "_IdxGroupEntries", AutoSync = AutoSync.OnInsert, DbType = "BigInt NOT NULL IDENTITY", IsPrimaryKey = true, IsDbGenerated = true)]
        public long IdxGroupEntries
        {
            get { return this._IdxGroupEntries; }
            set { this._IdxGroupEntries = value; }
        }

        [Column(Storage = "_GroupNamesIdx", DbType = "BigInt NOT NULL")]
        public long GroupNamesIdx
        {
            get { return this._GroupNamesIdx; }
            set { this._GroupNamesIdx = value; }
        }

        [Column(Storage = "_Owner", DbType = "NVarChar(128) NOT NULL", CanBeNull = false)]
        public string Owner
        {
            get { return this._Owner; }
            set { this._Owner = value; }
        }
    }

    [Table(Name = "Aliases")]
    public partial class Aliase
    {
        private long _IdxAliases;
        private string _Alias;
        private string _Owner;
        private string _LocalThumbnailPath;

        [Column(Storage = "_IdxAliases", AutoSync = AutoSync.OnInsert, DbType = "BigInt NOT NULL IDENTITY", IsPrimaryKey = true, IsDbGenerated = true)]
        public long IdxAliases
        {
            get { return this._IdxAliases; }
            set { this._IdxAliases = value; }
        }

        [Column(Storage = "_Alias", DbType = "NVarChar(128) NOT NULL", CanBeNull = false)]
        public string Alias
        {
            get { return this._Alias; }
            set { this._Alias = value; }
        }

        [Column(Storage = "_Owner", DbType = "NVarChar(128) NOT NULL", CanBeNull = false)]
        public string Owner
        {
            get { return this._Owner; }
            set { this._Owner = value; }
        }

        [Column(Storage = "_LocalThumbnailPath", DbType = "NVarChar(260)")]
        public string LocalThumbnailPath
        {
            get { return this._LocalThumbnailPath; }
            set { this._LocalThumbnailPath = value; }
        }
    }

    [Table(Name = "UploadEntries")]
    public partial class UploadEntry
    {
        private long _IdxUploadEntries;
        private eUploadStatusType _StatusType;

        [Column(Storage = "_IdxUploadEntries", AutoSync = AutoSync.OnInsert, DbType = "BigInt NOT NULL IDENTITY", IsPrimaryKey = true, IsDbGenerated = true)]
        public long IdxUploadEntries
        {
            get { return this._IdxUploadEntries; }
            set { this._IdxUploadEntries = value; }
        }

        [Column(Storage = "_StatusType", DbType = "Int NOT NULL")]
        public eUploadStatusType StatusType
        {
            get { return this._StatusType; }
            set { this._StatusType = value; }
        }
    }
}

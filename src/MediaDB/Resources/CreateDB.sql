CREATE TABLE FileTypes (
    IdxFileTypes bigint IDENTITY(1,1) PRIMARY KEY,
    Name nvarchar(128) NOT NULL
);
CREATE TABLE ProviderNames (
    IdxProviderNames bigint IDENTITY(1,1) PRIMARY KEY,
    Name nvarchar(128) NOT NULL
);
CREATE TABLE ContentItems (
    IdxContentItems bigint IDENTITY(1,1) PRIMARY KEY,
    DisplayName nvarchar(4000) NOT NULL,
    FileTypesIdx bigint NOT NULL,
    ProvidersIdx bigint NOT NULL,
    Size bigint,
    ModifiedTime datetime NOT NULL,
    Location nvarchar(260) NOT NULL,
    Url nvarchar(4000) NOT NULL,
    RemoteUrl nvarchar(4000),
    Owner nvarchar(128) NOT NULL,
    Artist nvarchar(128),
    Album nvarchar(128),
    MediaID nvarchar(128),
    LocalThumbnailPath nvarchar(260),
    RemoteThumbnailPath nvarchar(260),
    Tags nvarchar(260),
    ExtendedPropertiesStore nvarchar(4000),
    ExtraInfo nvarchar(260),
    IsRemote tinyint,
    Streamable tinyint,
    Duration bigint,
    Width bigint,
    FileCached tinyint,
    ItemTypeIdx bigint,
    IsFavorite tinyint DEFAULT 0,
    CONSTRAINT FK_ContentItems_FileTypes FOREIGN KEY (FileTypesIdx) REFERENCES FileTypes (IdxFileTypes) ON DELETE CASCADE,
    CONSTRAINT FK_ContentItems_ProviderNames FOREIGN KEY (ProvidersIdx) REFERENCES ProviderNames (IdxProviderNames) ON DELETE CASCADE
);
CREATE TABLE RecentItems (
    IdxRecentItems bigint IDENTITY(1,1) PRIMARY KEY,
    ContentItemsIdx bigint NOT NULL,
    CONSTRAINT FK_RecentItems_ContentItems FOREIGN KEY (ContentItemsIdx) REFERENCES ContentItems (IdxContentItems)
);
CREATE TABLE GroupNames (
    IdxGroupNames bigint IDENTITY(1,1) PRIMARY KEY,
    GroupName nvarchar(128) NOT NULL
);
CREATE TABLE GroupEntries (
    IdxGroupEntries bigint IDENTITY(1,1) PRIMARY KEY,
    GroupNamesIdx bigint NOT NULL,
    Owner nvarchar(128) NOT NULL
);
CREATE TABLE Aliases (
    IdxAliases bigint IDENTITY(1,1) PRIMARY KEY,
    Alias nvarchar(128) NOT NULL,
    Owner nvarchar(128) NOT NULL,
    LocalThumbnailPath nvarchar(260)
);
CREATE TABLE UploadEntries (
    IdxUploadEntries bigint IDENTITY(1,1) PRIMARY KEY,
    StatusType int NOT NULL
);

-- The media library schema (version 38), in the T-SQL that the SQL Server stand-in
-- (stubs/SqlServer) takes. Rebuilt from the persistent classes, res/MediaLibMapping.xml and
-- the SQL that DataAccess sends; run in an empty library database it makes the template
-- libraries in data/templates (see stubs/SqlServer/make-template.sh).

create table volume (
	id int identity(1,1) primary key,
	serialNumber int not null,
	displayName nvarchar(260) null,
	rootPath nvarchar(260) null,
	volumeName nvarchar(260) null,
	offline bit not null default 0
);

create table propertyType (
	id int identity(1,1) primary key,
	version int not null default 0,
	idGuid uniqueidentifier null,
	nameEnum int not null,
	displayName nvarchar(80) not null,
	valueType int not null,
	isReadOnly bit not null default 0,
	maxLength int null,
	imageInternalId int null
);

create table product (
	id int identity(1,1) primary key,
	version int not null default 0,
	title nvarchar(255) not null,
	description nvarchar(2000) not null,
	urlDisplayName nvarchar(255) null,
	url nvarchar(1024) null,
	bitmapData image null,
	tag nvarchar(255) null,
	tagPropertyTypeId int null references propertyType(id) on delete set null
);

create table item (
	id int identity(1,1) primary key,
	version int not null default 0,
	uniqueId uniqueidentifier not null unique,
	isFileBacked bit not null,
	isOffline bit not null,
	isAudio bit not null,
	isVideo bit not null,
	isImage bit not null,
	isMidi bit not null,
	isInternalUse bit not null,
	lastSynchronizedUtc datetime not null,
	createdUtc datetime null,
	lastModifiedUtc datetime null,
	displayName nvarchar(260) not null,
	fullPath nvarchar(260) not null,
	sizeInBytes bigint null,
	volumeId int null references volume(id) on delete set null,
	productId int null references product(id) on delete set null,
	rating int not null,
	fileExtension nvarchar(50) null,
	fileFormat nvarchar(255) null,
	fileFormatEnum int not null
);
create index ixItemFullPath on item (fullPath);
create index ixItemDisplayName on item (displayName);

create table property (
	id int identity(1,1) primary key,
	itemId int not null references item(id) on delete cascade,
	propertyTypeId int not null references propertyType(id) on delete cascade,
	isReadOnly bit not null default 0,
	valueString nvarchar(4000) null,
	valueBool bit null,
	valueDateTime datetime null,
	valueDouble float null,
	valueLong bigint null,
	valueEnum int null,
	unique (itemId, propertyTypeId)
);
create index ixPropertyType on property (propertyTypeId);

create table relation (
	id int identity(1,1) primary key,
	sourceItemId int not null references item(id) on delete cascade,
	targetItemId int not null references item(id) on delete cascade,
	relationType int not null,
	targetLifetime int not null,
	lastModifiedUtc datetime not null,
	unique (sourceItemId, targetItemId, relationType)
);
create index ixRelationTarget on relation (targetItemId);

create table propertyTypeTreeNode (
	id int identity(1,1) primary key,
	treeVersion int not null,
	leftValue int not null,
	rightValue int not null,
	propertyTypeId int not null references propertyType(id) on delete cascade
);

create table serializedObject (
	id int identity(1,1) primary key,
	typeName nvarchar(255) not null,
	objectName nvarchar(255) not null,
	xmlText ntext not null,
	unique (typeName, objectName)
);

create table objectVersion (
	objectName nvarchar(128) not null primary key,
	objectVersion int not null,
	version int not null default 0
);

create table databaseConfig (
	schemaVersion int not null primary key,
	requiresItemUpdate bit not null
);
GO

create procedure spPerformMaintenance as
	update statistics item;
	update statistics property;
	update statistics relation;
	dbcc shrinkdatabase (0)
GO

insert into databaseConfig (schemaVersion, requiresItemUpdate) values (38, 0);
insert into objectVersion (objectName, objectVersion, version) values (N'tagTree', 1, 0);

-- the built-in property types (nameEnum = PropertyTypeEnum, valueType = ValueType)
insert into propertyType (nameEnum, displayName, valueType, isReadOnly, maxLength) values (2, N'Comments', 1, 0, 450);
insert into propertyType (nameEnum, displayName, valueType, isReadOnly, maxLength) values (3, N'Copyright', 1, 0, 450);
insert into propertyType (nameEnum, displayName, valueType, isReadOnly, maxLength) values (4, N'Engineer', 1, 0, 450);
insert into propertyType (nameEnum, displayName, valueType, isReadOnly, maxLength) values (5, N'Archival Location', 1, 0, 450);
insert into propertyType (nameEnum, displayName, valueType, isReadOnly, maxLength) values (6, N'Artist', 1, 0, 450);
insert into propertyType (nameEnum, displayName, valueType, isReadOnly, maxLength) values (7, N'Commissioned', 1, 0, 450);
insert into propertyType (nameEnum, displayName, valueType, isReadOnly, maxLength) values (8, N'Genre', 1, 0, 450);
insert into propertyType (nameEnum, displayName, valueType, isReadOnly, maxLength) values (9, N'Keywords', 1, 0, 450);
insert into propertyType (nameEnum, displayName, valueType, isReadOnly, maxLength) values (10, N'Subject', 1, 0, 450);
insert into propertyType (nameEnum, displayName, valueType, isReadOnly, maxLength) values (11, N'Title', 1, 0, 450);
insert into propertyType (nameEnum, displayName, valueType, isReadOnly, maxLength) values (12, N'Format Type', 6, 1, null);
insert into propertyType (nameEnum, displayName, valueType, isReadOnly, maxLength) values (13, N'Tags', 1, 1, 450);
insert into propertyType (nameEnum, displayName, valueType, isReadOnly, maxLength) values (14, N'Name', 1, 0, 450);
insert into propertyType (nameEnum, displayName, valueType, isReadOnly, maxLength) values (15, N'Path', 1, 1, 260);
insert into propertyType (nameEnum, displayName, valueType, isReadOnly, maxLength) values (16, N'Has Video', 2, 1, null);
insert into propertyType (nameEnum, displayName, valueType, isReadOnly, maxLength) values (17, N'Bit Rate', 5, 1, null);
insert into propertyType (nameEnum, displayName, valueType, isReadOnly, maxLength) values (18, N'Has Audio', 2, 1, null);
insert into propertyType (nameEnum, displayName, valueType, isReadOnly, maxLength) values (19, N'Sample Rate', 5, 1, null);
insert into propertyType (nameEnum, displayName, valueType, isReadOnly, maxLength) values (20, N'Channels', 5, 1, null);
insert into propertyType (nameEnum, displayName, valueType, isReadOnly, maxLength) values (21, N'Bit Depth', 5, 1, null);
insert into propertyType (nameEnum, displayName, valueType, isReadOnly, maxLength) values (22, N'Has MIDI', 2, 1, null);
insert into propertyType (nameEnum, displayName, valueType, isReadOnly, maxLength) values (23, N'Rating', 5, 0, null);
insert into propertyType (nameEnum, displayName, valueType, isReadOnly, maxLength) values (24, N'Has Image', 2, 1, null);
insert into propertyType (nameEnum, displayName, valueType, isReadOnly, maxLength) values (25, N'Modified', 3, 1, null);
insert into propertyType (nameEnum, displayName, valueType, isReadOnly, maxLength) values (26, N'Created', 3, 1, null);
insert into propertyType (nameEnum, displayName, valueType, isReadOnly, maxLength) values (27, N'Size', 5, 1, null);
insert into propertyType (nameEnum, displayName, valueType, isReadOnly, maxLength) values (28, N'ACID Type', 6, 0, null);
insert into propertyType (nameEnum, displayName, valueType, isReadOnly, maxLength) values (29, N'ACID Beats', 5, 0, null);
insert into propertyType (nameEnum, displayName, valueType, isReadOnly, maxLength) values (30, N'ACID Tempo', 4, 0, null);
insert into propertyType (nameEnum, displayName, valueType, isReadOnly, maxLength) values (31, N'ACID Root Note', 1, 0, 450);
insert into propertyType (nameEnum, displayName, valueType, isReadOnly, maxLength) values (32, N'Track Number', 5, 0, null);
insert into propertyType (nameEnum, displayName, valueType, isReadOnly, maxLength) values (33, N'Disc Number', 5, 0, null);
insert into propertyType (nameEnum, displayName, valueType, isReadOnly, maxLength) values (34, N'Duration', 5, 1, null);
insert into propertyType (nameEnum, displayName, valueType, isReadOnly, maxLength) values (35, N'Album', 1, 0, 450);
insert into propertyType (nameEnum, displayName, valueType, isReadOnly, maxLength) values (36, N'Composer', 1, 0, 450);
insert into propertyType (nameEnum, displayName, valueType, isReadOnly, maxLength) values (37, N'Year', 5, 0, null);
insert into propertyType (nameEnum, displayName, valueType, isReadOnly, maxLength) values (38, N'Format', 1, 1, 255);
insert into propertyType (nameEnum, displayName, valueType, isReadOnly, maxLength) values (39, N'Extension', 1, 1, 50);
insert into propertyType (nameEnum, displayName, valueType, isReadOnly, maxLength) values (40, N'Offline', 2, 1, null);
insert into propertyType (nameEnum, displayName, valueType, isReadOnly, maxLength) values (41, N'Frame Width', 5, 1, null);
insert into propertyType (nameEnum, displayName, valueType, isReadOnly, maxLength) values (42, N'Frame Height', 5, 1, null);
insert into propertyType (nameEnum, displayName, valueType, isReadOnly, maxLength) values (43, N'Timecode In', 5, 1, null);
insert into propertyType (nameEnum, displayName, valueType, isReadOnly, maxLength) values (44, N'Timecode Out', 5, 1, null);
insert into propertyType (nameEnum, displayName, valueType, isReadOnly, maxLength) values (45, N'Tape Name', 1, 0, 450);
insert into propertyType (nameEnum, displayName, valueType, isReadOnly, maxLength) values (46, N'Frame Rate', 4, 1, null);
insert into propertyType (nameEnum, displayName, valueType, isReadOnly, maxLength) values (47, N'Field Order', 6, 1, null);
insert into propertyType (nameEnum, displayName, valueType, isReadOnly, maxLength) values (48, N'Alpha Channel', 6, 1, null);
insert into propertyType (nameEnum, displayName, valueType, isReadOnly, maxLength) values (49, N'Pixel Aspect Ratio', 4, 1, null);
insert into propertyType (nameEnum, displayName, valueType, isReadOnly, maxLength) values (50, N'Date Taken', 3, 1, null);
insert into propertyType (nameEnum, displayName, valueType, isReadOnly, maxLength) values (52, N'Camera Make', 1, 1, 450);
insert into propertyType (nameEnum, displayName, valueType, isReadOnly, maxLength) values (53, N'Camera Model', 1, 1, 450);
insert into propertyType (nameEnum, displayName, valueType, isReadOnly, maxLength) values (54, N'Flash Fired', 2, 1, null);
insert into propertyType (nameEnum, displayName, valueType, isReadOnly, maxLength) values (55, N'Thumbnail Frame', 5, 1, null);
insert into propertyType (nameEnum, displayName, valueType, isReadOnly, maxLength) values (56, N'Frame Count', 5, 1, null);

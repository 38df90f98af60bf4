-- Schema change to version 38 of a media library: ScriptExtractor writes it out with the
-- database name token replaced by the bracketed library name; ScriptRunner runs it with osql.
-- data/MediaLibrary.sql is the version 38 schema in full; this step records the version.
use $DATABASE_NAME$
GO
insert into databaseConfig (schemaVersion, requiresItemUpdate) values (38, 0)
GO

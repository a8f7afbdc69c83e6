/*
 * Holds the SQL fragments, table and column names, and fixed queries used to build and upgrade the
 * user profile database. Many fragments carry their own spaces and commas so callers can
 * concatenate them directly, for example Create + "Tab" + OpenBracket + TabsTable.Id +
 * IntPKeyAutoIncr. The UserSetting queries add a UserId column by rebuilding the table. SQL allows
 * only one order for this: create UserSettings_Upgrade, copy the rows into it, drop UserSetting,
 * then rename the new table.
 */
using System;

using Microsoft.Data.Sqlite;
using Microsoft.Extensions.DependencyInjection;

namespace Dratavo.SurfBrowser.WindowsModern.Implementation.Database
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Security;
    using System.Security.Cryptography;
    using Microsoft.Data.Sqlite;
    using Dratavo.SurfBrowser.WindowsModern.Implementation.DataProviders;
    using Dratavo.SurfBrowser.WindowsModern.Implementation.Providers;

    /// <summary>
    /// Names and queries of the user profile database.
    /// </summary>
    public static class DbConstants
    {
        // Database related constants
        public const string UserProfileDbName = "Surf_UserProfile.db";
        public const string SurfBackupDbName = "Surf_UserProfile_BackUp.db";
        /// <summary>
        /// Ends in a space, like ColumnUserId, so a type fragment can follow without a separator.
        /// </summary>
        public const string ID = "_id ";
        public const string ColumnUserId = "userID ";
        /// <summary>
        /// Ends in a space so a table name can go right after it, as in Create + "History" giving
        /// "CREATE TABLE IF NOT EXISTS History".
        /// </summary>
        public const string Create = "CREATE TABLE IF NOT EXISTS ";
        /// <summary>
        /// Type fragments start with a space and mostly end with a comma. The WithoutComma forms
        /// are for the last column before CloseBracket.
        /// </summary>
        public const string Text = " TEXT,";
        public const string TextNotNull = " TEXT NOT NULL,";
        public const string TextWithoutComma = " TEXT";
        public const string IntegerWithoutComma = " INTEGER";
        public const string Integer = " INTEGER,";
        public const string OpenBracket = "(";
        public const string CloseBracket = ")";
        /// <summary>
        /// Ends with a comma, so it cannot be the last column before CloseBracket.
        /// </summary>
        public const string IntPKeyAutoIncr = " INTEGER PRIMARY KEY AUTOINCREMENT,";
        /// <summary>
        /// DropTable, DeleteFrom, InsertInto and Update end in a space so a table name can be
        /// appended directly.
        /// </summary>
        public const string DropTable = "DROP TABLE IF EXISTS ";
        public const string DeleteFrom = "DELETE FROM ";
        public const string InsertInto = "INSERT INTO ";
        public const string Update = "UPDATE ";
        public const string Comma = ",";
        public const string CommaWithSpace = ", ";
        /// <summary>
        /// Padded with spaces on both sides so conditions join directly, as in a + ClauseAnd + b.
        /// </summary>
        public const string ClauseOr = " OR ";
        public const string ClauseAnd = " AND ";

        public const int BookmarkTypePersonal = 1;
        public const int BookmarkTypeCorporate = 2;

        public const string BigInt = " BIGINT,";
        public const string Double = " DOUBLE,";
        public const string BigIntWithoutComma = " BIGINT";
        public const string Uncategorized = "uncategorized";
        public const ushort ApiTimeout = 10;

        /// <summary>
        /// Select, OrderBy and Desc carry no spaces, and From has only a trailing space, so callers
        /// must add their own spacing around these.
        /// </summary>
        public const string Select = "SELECT";
        public const string From = "FROM ";
        public const string OrderBy = "ORDER BY";
        public const string Desc = "DESC";
        /// <summary>
        /// Creates the KeyValue table with the columns KeyValueTable names. IF NOT EXISTS lets it
        /// run again on a database that already has the table without error.
        /// </summary>
        public const string DbUpgradeVersion2026000 = "CREATE TABLE IF NOT EXISTS KeyValue(Id INTEGER PRIMARY KEY AUTOINCREMENT, Key TEXT, Value TEXT);";
        
        /// <summary>
        /// Each nested class names one table and its columns. Queries are assembled from these
        /// strings, so changing a value here changes the SQL sent to the database, not just a
        /// label.
        /// </summary>
        public static class BookmarkTable
        {
            public const string TableName = "Bookmark";
            public const string BookmarkId = "BookmarkId";
            public const string BookmarkTitle = "BookmarkTitle";
            public const string BookmarkUrl = "BookmarkUrl";
            public const string BookmarkType = "BookmarkType";
            public const string BookmarkTimeStamp = "BookmarkTimeStamp";
            public const string BookmarkFavIcon = "BookmarkFavIcon";
            public const string UserId = "UserId";
        }

        public static class CategoryTable
        {
            public const string TableName = "Category";
            /// <summary>
            /// The column is CategoryId, unlike KeyValueTable.Id and TabsTable.Id, which are the
            /// plain column Id.
            /// </summary>
            public const string Id = "CategoryId";
            public const string HostName = "Hostname";
            public const string Categories = "Categories";
            public const string CreatedTimeStamp = "CreatedTimeStamp";
        }

        public static class DownloadTable
        {
            public const string TableName = "DownloadContent";
            public const string DownloadStatus = "downloadStatus";
            public const string ContentPath = "contentPath";
            public const string DownloadTime = "downloadedTime";
            public const string DownloadId = "DownloadId";
            public const string InterruptReason = "interruptReason";
            public const string CurrentFileSize = "currentFileSize"; //Current file size that is saved to disk
            public const string CurrentDownloadPercent = "currentDownloadPercent"; //Current downloaded percentage
            public const string TimeLeft = "timeLeft"; // remaining Time to download the file
            public const string FileSize = "FileSize"; //Total file size
            public const string Url = "url";
            public const string Filename = "Filename";
            public const string ModifiedTime = "ModifiedTime";
            public const string Mimetype = "Mimetype";
            public const string IsDownloadChunked = "IsDownloadChunked";
            public const string UserId = "UserId";
        }

        public static class HistoryTable
        {
            public const string TableName = "History";
            public const string HistoryId = "HistoryId";
            public const string HistoryTitle = "HistoryTitle";
            /// <summary>
            /// The stored column spelling is HistoryURL, in upper case.
            /// </summary>
            public const string HistoryUrl = "HistoryURL";
            public const string HistoryTimeStamp = "HistoryTimeStamp";
            public const string UserId = "UserId";
        }

        public static class ImageCacheTable
        {
            public const string TableName = "ImageCache";
            public const string ImageUrl = "ImageUrl";
            public const string CachedImageData = "CachedImageData";
        }

        public static class KeyValueTable
        {
            public const string TableName = "KeyValue";
            public const string Id = "Id";
            public const string Key = "Key";
            public const string Value = "Value";
        }

        public static class TabsTable
        {
            public const string TableName = "Tab";
            public const string Id = "Id";
            public const string TabTitle = "TabTitle";
            public const string TabUrl = "TabUrl";
            public const string TabName = "TabName";
            public const string TabType = "TabType";
            public const string ParentTabId = "ParentTabId";
            public const string UserId = "UserId";
        }

        public static class UserSettingTable
        {
            public const string TableName = "UserSetting";
            /// <summary>
            /// The lowercase key and value here, and Key and Value in the migration queries, name
            /// the same columns because SQLite identifiers ignore case. ColumnValuePrev is the
            /// PayloadValue column.
            /// </summary>
            public const string ColumnKey = "key";
            public const string ColumnValue = "value";
            public const string ColumnValuePrev = "PayloadValue";
            public const string ColumnIsUserConfigurable = "IsUserConfigurable";
            public const string UserId = "UserId";
        }

        public static class UserTable
        {
            public const string TableName = "User";
            public const string Email = "Email";
            public const string UserId = "UserId";
            public const string LoginType = "LoginType";
        }

        /// <summary>
        /// Email is UNIQUE, so a second user with the same email cannot be inserted, whatever its
        /// LoginType.
        /// </summary>
        public const string UserTableSqlQuery = "CREATE TABLE IF NOT EXISTS User(UserId INTEGER PRIMARY KEY AUTOINCREMENT,Email TEXT UNIQUE, LoginType TEXT);";
        /// <summary>
        /// Existing tab rows get UserId 0 from the DEFAULT. SQLite has no IF NOT EXISTS for ADD
        /// COLUMN, so this fails on a table that already has the column.
        /// </summary>
        public const string TabTableUpgradeQuery = "ALTER TABLE Tab ADD COLUMN UserId INTEGER DEFAULT 0;";
        /// <summary>
        /// Final migration step. The rename only succeeds once the old UserSetting table has been
        /// dropped.
        /// </summary>
        public const string AlterUserSettingTableQuery = "ALTER TABLE UserSettings_Upgrade RENAME TO UserSetting;";
        /// <summary>
        /// Has no IF EXISTS, so it fails when UserSetting is absent. It must run after the copy
        /// step.
        /// </summary>
        public const string DropUserSettingTableQuery = "DROP TABLE UserSetting;";

        /// <summary>
        /// Copies every setting row with its id, and gives every copied row UserId 0.
        /// UserSettings_Upgrade must already exist.
        /// </summary>
        public const string CopyUserSettingTableToNewTableQuery = @"
                INSERT INTO UserSettings_Upgrade (UserSettingId, Key, Value, PayloadValue, IsUserConfigurable, UserId)
                SELECT UserSettingId, Key, Value, PayloadValue, IsUserConfigurable, 0 
                FROM UserSetting;";

        /// <summary>
        /// Plain CREATE TABLE without IF NOT EXISTS, so a leftover UserSettings_Upgrade must be
        /// dropped first with DropUpgradedUserSettingTableQuery.
        /// </summary>
        public const string CreateNewUserSettingTableQuery = @"
                CREATE TABLE UserSettings_Upgrade (
                    UserSettingId INTEGER PRIMARY KEY AUTOINCREMENT,
                    Key TEXT,
                    Value TEXT,
                    PayloadValue TEXT,
                    IsUserConfigurable BIT,
                    UserId INTEGER Default 0
                );";

        /// <summary>
        /// IF EXISTS means this does not fail when no UserSettings_Upgrade table is present.
        /// </summary>
        public const string DropUpgradedUserSettingTableQuery = "DROP TABLE IF EXISTS UserSettings_Upgrade;";
    }
}

namespace Dratavo.IoT.NetStandardCommon
{
    public static class Constants
    {
        /// <summary>
        /// Represents the name of the API client with the "Front End" type. This is a public client created by default in the codebase
        /// </summary>
        public const string FrontEndApiClientName = "Front End";

        /// <summary>
        /// The name with which the log level is stored in the DB settings table
        /// </summary>
        public const string LogLevelDbConfigName = "LogLevel";

        /// <summary>
        /// The Connect login endpoint according to the local setup
        /// </summary>
        public const string ConnectLocalLoginEnpoint = "/Connect/#/login";

        /// <summary>
        /// The Connect login endpoint according to a cloud setup
        /// </summary>
        public const string ConnectLoginEndpoint = "/Connect/login";

        /// <summary>
        /// The key that is concatenated with the Api endpoint to denote that any request to that 
        /// endpoint is a data collection call into the database
        /// </summary>
        public const string DataCollectionActionSuffix = "&datacollection()";
        /// <summary>
        /// The name of the header that holds total count in the http response
        /// </summary>
        public const string TotalCountHeaderName = "total-count";

        /// <summary>
        /// DB Secret key name for the file store encryption KEK.
        /// </summary>
        public const string DatabaseFileStoreKeyEncryptionKeyName = "FS_KEK";

        /// <summary>
        /// DB Secret key name for the file store encryption DEK.
        /// </summary>
        public const string DatabaseFileStoreDataEncryptionKeyName = "FS_DEK";

        /// <summary>
        /// DB Secret key name for the MS encryption DEK.
        /// </summary>
        public const string DatabaseDataEncryptionKeyName = "MS_DEK";

        /// <summary>
        /// DB Secret key name for the token encryption DEK.
        /// </summary>
        public const string DatabaseTokenEncryptionKeyName = "MS_TEK";
    }
}

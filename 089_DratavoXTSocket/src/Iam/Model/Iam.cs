namespace Dratavo.XTSocket.Iam.Model
{
    /// <summary>
    /// Represents the types of Important market criteria
    /// </summary>
    internal enum IAM
    {
        /// <summary>
        /// Member names act as lookup keys, so renaming one changes which string a key resolves to.
        /// </summary>
        RAM_USED,
        RAM_USED_PERCENT,
        PRIVATE_MEMORY,
        APP_PRIORITY,
        VIRTUAL_MEMORY,
        APP_CACHE,
        INTERNAL_STORAGE,
        CRASHES,
        LAST_OPENED
    }
}

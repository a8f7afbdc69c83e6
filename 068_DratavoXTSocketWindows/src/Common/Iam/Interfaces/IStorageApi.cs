namespace Dratavo.XTSocket.Common.Iam.Interfaces;

public interface IStorageApi
{
    /// <summary>
    /// Size of the application's cache folder in MiB.
    /// </summary>
    long FetchAppCacheSize();

    /// <summary>
    /// Size of the application's data folder in MiB.
    /// </summary>
    long FetchInternalStorageSize();
}

namespace Dratavo.Utilities.Zip
{
    using System;

    /// <summary>
    /// A zip archive could not be read or extracted.
    /// </summary>
    public class ZipException : Exception
    {
        public ZipException(string message) : base(message)
        {
        }

        public ZipException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}

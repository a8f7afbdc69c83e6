namespace Dratavo.HelpDesk.Service.Activity.Database.Interface
{
    using System;

    /// <summary>
    /// An insert broke a unique index of the database (SQL Server error 2601).
    /// </summary>
    [Serializable]
    public class UniqueConstraintException : Exception
    {
        public UniqueConstraintException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}

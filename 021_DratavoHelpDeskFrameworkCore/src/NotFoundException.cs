namespace Dratavo.HelpDesk.Framework.Core
{
    using System;

    /// <summary>
    /// The requested resource does not exist; the self host answers it with 404 Not Found.
    /// </summary>
    [Serializable]
    public class NotFoundException : Exception
    {
        public NotFoundException()
            : base("The requested resource was not found.")
        {
        }

        public NotFoundException(string message)
            : base(message)
        {
        }
    }
}

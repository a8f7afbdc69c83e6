namespace Dratavo.HelpDesk.Framework.Core
{
    using System;

    /// <summary>
    /// The request's input is not acceptable; the self host answers it with 400 Bad Request.
    /// </summary>
    [Serializable]
    public class InvalidInputException : Exception
    {
        public InvalidInputException()
            : base("The input is not valid.")
        {
        }

        public InvalidInputException(string message)
            : base(message)
        {
        }
    }
}

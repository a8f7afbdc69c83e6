using System;

namespace Dratavo.Cryptography.Scep.Transport.Request
{
    /// <summary>
    /// A request pairs a mandatory operation with a message string for the URL. A null operation is
    /// rejected here.
    /// </summary>
    public abstract class BaseRequest
    {
        private readonly Operation _operation;

        protected BaseRequest(Operation operation)
        {
            if (operation == null) throw new ArgumentNullException("operation");

            _operation = operation;
        }

        public Operation GetOperation()
        {
            return _operation;
        }

        public abstract string GetMessage();
    }
}

/*
 * ConnectExceptionHandler answers this exception with 500. The int-id overload stores the id as
 * text in the parameter, so entity 42 appears as param "42".
 */
using Dratavo.Connect.ManagementServer.WebEntities;

namespace Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions
{
    /// <summary>
    /// The message-only overload passes a null parameter, so no param appears in the error body or
    /// log.
    /// </summary>
    public class CacheCorruptException : BaseException
    {
        #region Constructors

        /// <inheritdoc />
        public CacheCorruptException(ErrorCode errorCode) : base(errorCode) { }

        /// <inheritdoc />
        public CacheCorruptException(ErrorCode errorCode, string message) : base(errorCode, null, message) { }

        /// <inheritdoc />
        public CacheCorruptException(ErrorCode errorCode, string entityId, string message) : base(errorCode, entityId, message) { }
        
        /// <inheritdoc />
        public CacheCorruptException(ErrorCode errorCode, int entityId, string message) : base(errorCode, entityId.ToString(), message) { }

        #endregion
    }
}

/*
 * Cache-corruption error whose constructors all forward to the local BaseException, turning an
 * optional entity id into the base parameter string.
 */
using Dratavo.IoT.ManagementServer.WebEntities;

namespace Dratavo.IoT.ManagementServer.ErrorHandling.Exceptions
{
    public class CacheCorruptException : BaseException
    {
        public CacheCorruptException(ErrorCode errorCode) : base(errorCode)
        {
        }

        /// <summary>
        /// A lone string here is the message, not an entity id, so the parameter passed on is null.
        /// </summary>
        public CacheCorruptException(ErrorCode errorCode, string message) : base(errorCode, null, message)
        {
        }

        public CacheCorruptException(ErrorCode errorCode, string entityId, string message) : base(errorCode, entityId, message)
        {
        }

        /// <summary>
        /// The int id is converted with ToString, so id 42 becomes the parameter "42".
        /// </summary>
        public CacheCorruptException(ErrorCode errorCode, int entityId, string message) : base(errorCode, entityId.ToString(), message)
        {
        }
    }
}

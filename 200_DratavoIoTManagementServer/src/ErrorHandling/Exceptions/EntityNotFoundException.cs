/*
 * Not-found error that carries the missing entity's id as the base parameter. String and int ids
 * reach the same base constructors, with int ids converted by ToString.
 */
using Dratavo.IoT.ManagementServer.WebEntities;

namespace Dratavo.IoT.ManagementServer.ErrorHandling.Exceptions
{
    public class EntityNotFoundException : BaseException
    {
        /// <summary>
        /// Unlike CacheCorruptException, a lone string here is taken as the entity id, not the
        /// message.
        /// </summary>
        public EntityNotFoundException(ErrorCode errorCode, string entityId) 
            : base(errorCode, entityId)
        {
        }

        public EntityNotFoundException(ErrorCode errorCode, string entityId, string message)
            : base(errorCode, entityId, message)
        {
        }

        public EntityNotFoundException(ErrorCode errorCode, int entityId)
            : base(errorCode, entityId.ToString())
        {
        }

        public EntityNotFoundException(ErrorCode errorCode, int entityId, string message)
            : base(errorCode, entityId.ToString(), message)
        {
        }

        public EntityNotFoundException(ErrorCode errorCode)
            : base(errorCode)
        {
        }
    }
}

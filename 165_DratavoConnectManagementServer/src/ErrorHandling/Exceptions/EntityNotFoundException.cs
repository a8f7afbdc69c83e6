using Dratavo.Connect.ManagementServer.WebEntities;

namespace Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions
{
    /// <summary>
    /// Mapped to 404 by both handlers. Parameter holds the missing entity's id; int ids are stored
    /// as their decimal text.
    /// </summary>
    public class EntityNotFoundException : BaseException
    {
        public EntityNotFoundException(ErrorCode errorCode, string entityId) : base(errorCode, entityId) { }

        public EntityNotFoundException(ErrorCode errorCode, string entityId, string message) : base(errorCode, entityId, message) { }

        public EntityNotFoundException(ErrorCode errorCode, int entityId) : base(errorCode, entityId.ToString()) { }

        public EntityNotFoundException(ErrorCode errorCode, int entityId, string message) : base(errorCode, entityId.ToString(), message) { }

        public EntityNotFoundException(ErrorCode errorCode) : base(errorCode) { }
    }
}

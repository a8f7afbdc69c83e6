namespace Dratavo.Connect.FileStoreService.ErrorHandling.Exceptions
{
    /// <summary>
    /// Represents an exception that is thrown when an entity is not found.
    /// </summary>
    public class EntityNotFoundException : BaseException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="EntityNotFoundException"/> class.
        /// </summary>
        /// <param name="errorCode">The error code.</param>
        /// <param name="entityId">The entity ID.</param>
        public EntityNotFoundException(ErrorCode errorCode, string? entityId) : base(errorCode, entityId)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EntityNotFoundException"/> class.
        /// </summary>
        /// <param name="errorCode">The error code.</param>
        /// <param name="entityId">The entity ID.</param>
        /// <param name="message">The error message.</param>
        public EntityNotFoundException(ErrorCode errorCode, string? entityId, string message) : base(errorCode, entityId, message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EntityNotFoundException"/> class.
        /// </summary>
        /// <param name="errorCode">The error code.</param>
        /// <param name="entityId">The entity ID.</param>
        public EntityNotFoundException(ErrorCode errorCode, int entityId) : base(errorCode, entityId.ToString())
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EntityNotFoundException"/> class.
        /// </summary>
        /// <param name="errorCode">The error code.</param>
        /// <param name="entityId">The entity ID.</param>
        /// <param name="message">The error message.</param>
        public EntityNotFoundException(ErrorCode errorCode, int entityId, string message) : base(errorCode, entityId.ToString(), message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EntityNotFoundException"/> class.
        /// </summary>
        /// <param name="errorCode">The error code.</param>
        public EntityNotFoundException(ErrorCode errorCode) : base(errorCode)
        {
        }
    }
}

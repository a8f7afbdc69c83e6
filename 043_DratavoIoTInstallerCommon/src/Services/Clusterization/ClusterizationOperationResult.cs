/*
 * Carries the outcome of an operation as a success flag with an optional error message and code.
 * The generic subclass also carries a typed result value. The constructors are the only places the
 * shown code assigns these properties.
 */
namespace Dratavo.IoT.Installer.Common.Services.Clusterization
{
    public class ClusterizationOperationResult<T> : ClusterizationOperationResult
    {
        public T Result { get; }

        /// <summary>
        /// Result is stored as given whatever isSuccess is, so a failed result can still carry a
        /// value.
        /// </summary>
        public ClusterizationOperationResult(bool isSuccess, T result, string errorMessage = null, int? errorCode = null)
            : base(isSuccess, errorMessage, errorCode)
        {
            Result = result;
        }
    }

    public class ClusterizationOperationResult
    {
        public bool IsSuccess { get; private set; }

        public string ErrorMessage { get; private set; }

        public int? ErrorCode { get; private set; }

        public ClusterizationOperationResult(bool isSuccess, string errorMessage = null, int? erroCode = null)
        {
            IsSuccess = isSuccess;
            ErrorMessage = errorMessage;
            ErrorCode = erroCode;
        }
    }
}

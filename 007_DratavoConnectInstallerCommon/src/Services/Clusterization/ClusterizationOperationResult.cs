/*
 * Carries the outcome of a clusterization operation: a success flag plus an optional error message
 * and error code. The generic subclass adds a typed Result. All values are fixed when the object
 * is constructed.
 */
namespace Dratavo.Connect.Installer.Common.Services.Clusterization;

public class ClusterizationOperationResult<T> : ClusterizationOperationResult
{
    public T Result { get; }

    /// <summary>
    /// The error fields go to the base constructor, and Result is stored even when isSuccess is
    /// false.
    /// </summary>
    public ClusterizationOperationResult(bool isSuccess, T result, string errorMessage = null, int? errorCode = null) : base(isSuccess, errorMessage, errorCode)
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

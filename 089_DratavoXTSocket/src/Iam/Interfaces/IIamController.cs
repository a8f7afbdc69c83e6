using Dratavo.XTSocket.Iam.Model;

namespace Dratavo.XTSocket.Iam.Interfaces
{
    /// <summary>
    /// Represents a controller for managing Importance activities
    /// It provides methods to start, stop collectors, and validate IAM types.
    /// </summary>
    internal interface IIamController
    {
        /// <summary>
        /// Start and Stop take the criterion, so one controller can drive collectors for several
        /// IAM values.
        /// </summary>
        void Start(IAM iam);

        CollectorResult Collect(IAM iam);

        void Stop(IAM iam);

        /// <summary>
        /// Validates a type string, which is expected before it is resolved with GetIamTypeByKey.
        /// </summary>
        bool IsValidIamType(string type);

        IAM GetIamTypeByKey(string key);
        
    }
}

/*
 * Base WCF contract with one state-check operation; contracts that inherit it expose that
 * operation too.
 */
using System.ServiceModel;

namespace Dratavo.TelnoNex.DraveNia.Common
{
    [ServiceContract]
    public interface IStateCheckable
    {
        [OperationContract]
        [FaultContract(typeof(ServerError))]
        CheckServiceStateResponse CheckServiceState(CheckServiceStateRequest request);
    }
}

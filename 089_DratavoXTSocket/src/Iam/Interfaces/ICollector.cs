/*
 * Per-IAM collector lifecycle: asynchronous Start and Stop around a synchronous Collect that
 * returns a CollectorResult.
 */
using System.Threading.Tasks;
using Dratavo.XTSocket.Iam.Model;

namespace Dratavo.XTSocket.Iam.Interfaces
{
    internal interface ICollector
    {
        Task Start(IAM iam);
        CollectorResult Collect(IAM iam);
        Task Stop(IAM iam);
    }
}

/*
 * Defines the contract for resolving an email address to a reporter id, by lookup or by creation,
 * with disposal of held resources.
 */
using System;

using Dratavo.HelpDesk.Service.Contracts.Email;

using System.Threading.Tasks;

namespace Dratavo.HelpDesk.Service.Workflow.RestApi.Providers
{
    public interface IReporterProvider: IDisposable
    {
        Task<int?> FindReporter(EmailAddressModel email);

        Task<int?> CreateReporter(EmailAddressModel email);
    }
}

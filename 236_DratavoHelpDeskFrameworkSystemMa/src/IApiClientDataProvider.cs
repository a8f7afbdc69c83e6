using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.HelpDesk.Framework.SystemManagement.Database.Interface
{
    /// <summary />
    [GeneratedCode("NG Code Generator", "1.0")]
    public interface IApiClientDataProvider
    {

        /// <summary>
        /// Returns a collection of all matching <see cref="ApiClientData" />.
        /// </summary>
        ICollection<ApiClientData> GetAll();
        /// <summary>
        /// Returns a collection of all matching <see cref="ApiClientData" />.
        /// </summary>
        Task<IEnumerable<ApiClientData>> GetAllAsync(CancellationToken cancellationToken = default(CancellationToken));
        /// <summary>
        /// Identify a <see cref="ApiClientData" />.
        /// </summary>
        ApiClientData Get(int? id);
        /// <summary>
        /// Identify a <see cref="ApiClientData" />.
        /// </summary>
        Task<ApiClientData> GetAsync(int? id, CancellationToken cancellationToken = default(CancellationToken));
        /// <summary>
        /// Returns a collection of all matching <see cref="ApiClientData" />.
        /// </summary>
        ICollection<ApiClientData> GetByClientId(string clientId);
        /// <summary>
        /// Returns a collection of all matching <see cref="ApiClientData" />.
        /// </summary>
        Task<IEnumerable<ApiClientData>> GetByClientIdAsync(string clientId, CancellationToken cancellationToken = default(CancellationToken));

        void Insert(ApiClientData value);
        Task<int> InsertAsync(ApiClientData value, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        ///  Identify a <see cref="ApiClientData" />.
        /// </summary>
        void Delete(int? id);

        /// <summary>
        ///  Identify a <see cref="ApiClientData" />.
        /// </summary>
        Task<int> DeleteAsync(int? id, CancellationToken cancellationToken = default(CancellationToken));
    }
}

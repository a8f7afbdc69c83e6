namespace Dratavo.HelpDesk.Service.Account.Database.Interface
{
    using System.Collections.Generic;
    using System.Threading.Tasks;

    /// <summary>
    /// This interface defines the methods to perform CRUD operations for the Clients table.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCode("NG Code Generator", "1.0")]
    public interface IClientsDataProvider
    {
        #region Get Methods

        /// <summary>
        /// Gets all rows from the Clients table.
        /// </summary>
        ICollection<ClientsData> GetAll();

        /// <summary>
        /// Gets all rows from the Clients table.  
        /// </summary>
        Task<IEnumerable<ClientsData>> GetAllAsync();

        /// <summary>
        /// Gets a specific set of rows from the Clients table.
        /// </summary>
        ICollection<ClientsData> GetSpecific(params int[] filter);

        /// <summary>
        /// Gets a specific set of rows from the Clients table.  
        /// </summary>
        Task<IEnumerable<ClientsData>> GetSpecificAsync(params int[] filter);

        /// <summary>
        /// Gets a row from the Clients table.
        /// </summary>
        ClientsData Get(int? id);

        /// <summary>
        /// Gets a row from the Clients table.  
        /// </summary>
        Task<ClientsData> GetAsync(int? id);
		
        #endregion

        #region Insert Methods

        /// <summary>
        /// Inserts a row in the Clients table.
        /// </summary>
        void  Insert(ClientsData value);
  
        /// <summary>
        /// Inserts a row in the Clients table.  
        /// </summary>
        Task<int> InsertAsync(ClientsData value);

        #endregion

        #region Update Methods

        /// <summary>
        /// Updates a row in the Clients table.
        /// </summary>
        void Update(ClientsData value, ClientsDataColumns ignoreColumns);

        /// <summary>
        /// Updates a row in the Clients table.  
        /// </summary>
        Task<int> UpdateAsync(ClientsData value, ClientsDataColumns ignoreColumns);

        #endregion

        #region Delete Methods

        /// <summary>
        /// Deletes a row from the Clients table.
        /// </summary>
        void Delete(int? id);

        /// <summary>
        /// Deletes a row from the Clients table.  
        /// </summary>
        Task<int> DeleteAsync(int? id);
		
        #endregion
    }
}

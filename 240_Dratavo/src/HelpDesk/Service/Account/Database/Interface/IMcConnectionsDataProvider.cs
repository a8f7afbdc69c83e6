namespace Dratavo.HelpDesk.Service.Account.Database.Interface
{
    using System.Collections.Generic;
    using System.Threading.Tasks;

    /// <summary>
    /// This interface defines the methods to perform CRUD operations for the McConnections table.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCode("NG Code Generator", "1.0")]
    public interface IMcConnectionsDataProvider
    {
        #region Get Methods

        /// <summary>
        /// Gets all rows from the McConnections table.
        /// </summary>
        ICollection<McConnectionsData> GetAll();

        /// <summary>
        /// Gets all rows from the McConnections table.  
        /// </summary>
        Task<IEnumerable<McConnectionsData>> GetAllAsync();

		/// <summary>
		/// Gets a row from the McConnections table.
		/// </summary>
		McConnectionsData Get(int? id);

		/// <summary>
		/// Gets a row from the McConnections table.  
		/// </summary>
		Task<McConnectionsData> GetAsync(int? id);		
		
		/// <summary>
		/// Gets rows from the McConnections table by the index 'ConnectionName'.
		/// </summary>
		ICollection<McConnectionsData> GetByConnectionName(string connectionName);

		/// <summary>
		/// Gets rows from the McConnections table by the index 'ConnectionName'.  
		/// </summary>
		Task<IEnumerable<McConnectionsData>> GetByConnectionNameAsync(string connectionName);
        #endregion

        #region Insert Methods

        /// <summary>
        /// Inserts a row in the McConnections table.
        /// </summary>
        void  Insert(McConnectionsData value);
  
        /// <summary>
        /// Inserts a row in the McConnections table.  
        /// </summary>
        Task<int> InsertAsync(McConnectionsData value);

        #endregion

        #region Update Methods

        /// <summary>
        /// Updates a row in the McConnections table.
        /// </summary>
        void Update(McConnectionsData value, McConnectionsDataColumns ignoreColumns);

        /// <summary>
        /// Updates a row in the McConnections table.  
        /// </summary>
        Task<int> UpdateAsync(McConnectionsData value, McConnectionsDataColumns ignoreColumns);

        #endregion

        #region Delete Methods

        /// <summary>
        /// Deletes a row from the McConnections table.
        /// </summary>
        void Delete(int? id);

        /// <summary>
        /// Deletes a row from the McConnections table.  
        /// </summary>
        Task<int> DeleteAsync(int? id);
		
        #endregion
    }
}

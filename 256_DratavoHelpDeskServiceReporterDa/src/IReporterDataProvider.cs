using System.Collections.Generic;

namespace Dratavo.HelpDesk.Service.Reporter.Database.Interface
{
	/// <summary>
	/// Provides database-based interactions for the <see cref="ReporterData"/> class.
	/// </summary>
	public interface IReporterDataProvider
	{
		/// <summary>
		/// Updates records to the ReporterData table.
		/// </summary>
		void Update(ReporterData value, ReporterDataColumns ignoreColumns);
	
		/// <summary>
		/// Updates records to the ReporterData table.
		/// </summary>
		void Update(IEnumerable<ReporterData> entities);

		/// <summary>
		/// Inserts records to the ReporterData table.
		/// </summary>
		void Insert(ReporterData value);
	
		/// <summary>
		/// Gets all records from the ReporterData table.
		/// </summary>
		ICollection<ReporterData> GetAll();
	
		/// <summary>
		/// Gets a record from the ReporterData table.
		/// </summary>
		ReporterData Get(int? reporterId);
	
		/// <summary>
		/// Gets a filtered set of records from the ReporterData table.
		/// </summary>
		ICollection<ReporterData> GetSpecific(params int[] filter);
	
		/// <summary>
		/// Inserts records to the ReporterData table.
		/// </summary>
		void Insert(IEnumerable<ReporterData> entities);
	}

}

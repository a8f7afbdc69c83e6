using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;

namespace Dratavo.Connect.ManagementServer.Services.Database
{
    /// <summary>
    /// Named counters used by auto-naming. By its name, FindOrAdd creates a counter that is missing
    /// instead of failing. Increasing adds value, e.g. seed 5 increased by 3 gives 8.
    /// </summary>
    public interface IAutoNameIncrementerDatabaseService
    {
        /// <summary>
        /// Retrieves the seed value for an incrementer identified by its name.
        /// </summary>
        /// <param name="context">The application's database context. </param>
        /// <param name="name">The name of the incrementer. </param>
        /// <returns>The incremeter that with its name matching the parameter. </returns>
        AutoNameIncrementer FindOrAddAutoNameIncrementer(ApplicationDbContext context, string name);

        /// <summary>
        /// Increases an incrementer specifed by its name. If the incrementer is found, then increments it by the value specified.
        /// </summary>
        /// <param name="context">The application's database context. </param>
        /// <param name="name">The name of the incrementer.</param>
        /// <param name="value">The incremeneter count.</param>
        void IncreaseIncrementerValue(ApplicationDbContext context, string name, int value);
    }
}

/*
 * Factory for the historical-data table definitions. Each table has one overload that takes an
 * alias and one that uses Alias.Auto. BuildAllTableList returns one instance of each of the four
 * tables, all with Alias.Empty.
 */
using SqExpress;

namespace Dratavo.IoT.ManagementServer.DataStructures.HistoricalData.SqTables
{
    public static class AllTables
    {
        public static TableBase[] BuildAllTableList()
        {
            // DeviceStateHistoryValues is placed after DeviceStateHistory and
            // DeviceStateHistoryProperties, the two tables its keys reference.
            var retVal = new TableBase[]
            {
                                                    GetDeviceStateHistory(SqExpress.Alias.Empty),
                                                    GetDeviceStateHistoryProperties(SqExpress.Alias.Empty),
                                                    GetMigrationHistory(SqExpress.Alias.Empty),
                                                    GetDeviceStateHistoryValues(SqExpress.Alias.Empty),
                                                    };

            return retVal;
        }

        public static TblDeviceStateHistory GetDeviceStateHistory(Alias alias)
        {
            return new TblDeviceStateHistory(alias);
        }

        /// <summary>
        /// Parameterless overloads give each instance its own automatically assigned alias, so two
        /// instances of a table can appear in one query as separate sources.
        /// </summary>
        public static TblDeviceStateHistory GetDeviceStateHistory()
        {
            return new TblDeviceStateHistory(Alias.Auto);
        }

        public static TblDeviceStateHistoryProperties GetDeviceStateHistoryProperties(Alias alias)
        {
            return new TblDeviceStateHistoryProperties(alias);
        }

        public static TblDeviceStateHistoryProperties GetDeviceStateHistoryProperties()
        {
            return new TblDeviceStateHistoryProperties(Alias.Auto);
        }

        /// <summary>
        /// The migration-history table is built the same way and is included in the full list
        /// beside the data tables.
        /// </summary>
        public static TblMigrationHistory GetMigrationHistory(Alias alias)
        {
            return new TblMigrationHistory(alias);
        }

        public static TblMigrationHistory GetMigrationHistory()
        {
            return new TblMigrationHistory(Alias.Auto);
        }

        public static TblDeviceStateHistoryValues GetDeviceStateHistoryValues(Alias alias)
        {
            return new TblDeviceStateHistoryValues(alias);
        }

        public static TblDeviceStateHistoryValues GetDeviceStateHistoryValues()
        {
            return new TblDeviceStateHistoryValues(Alias.Auto);
        }
    }
}

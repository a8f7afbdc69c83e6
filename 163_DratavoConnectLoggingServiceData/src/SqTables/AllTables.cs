/*
 * Factory methods hand out new SqExpress descriptors for the five database tables, each in two
 * forms: one taking an explicit alias and one using Alias.Auto. Every call builds a fresh
 * instance, so a caller can hold several copies of one table under different aliases, for example
 * to join a table with itself.
 */
using SqExpress;
namespace Dratavo.Connect.LoggingService.Database.Ado.SqTables
{	public static class AllTables
	{
		/// <summary>
		/// Give each instance its own alias when the same table appears more than once in a single
		/// query.
		/// </summary>
		public static TblLogs GetLogs(SqExpress.Alias alias)
        {
            return new TblLogs(alias);
        }

		public static TblLogs GetLogs()
        {
            return new TblLogs(Alias.Auto);
        }

        public static TblSettings GetSettings(SqExpress.Alias alias)
        {
            return new TblSettings(alias);
        }

		public static TblSettings GetSettings()
        {
            return new TblSettings(Alias.Auto);
        }

		public static TblConnectCertificates GetConnectCertificates(SqExpress.Alias alias)
        {
            return new TblConnectCertificates(alias);
        }

		public static TblConnectCertificates GetConnectCertificates()
        {
            return new TblConnectCertificates(Alias.Auto);
        }

        public static TblSynchronizedProcesses GetSynchronizedProcesses(SqExpress.Alias alias)
        {
            return new TblSynchronizedProcesses(alias);
        }

		public static TblSynchronizedProcesses GetSynchronizedProcesses()
        {
            return new TblSynchronizedProcesses(Alias.Auto);
        }

		public static TblMigrationHistory GetMigrationHistory(SqExpress.Alias alias)
        {
            return new TblMigrationHistory(alias);
        }

		public static TblMigrationHistory GetMigrationHistory()
        {
            return new TblMigrationHistory(Alias.Auto);
        }
	}
}

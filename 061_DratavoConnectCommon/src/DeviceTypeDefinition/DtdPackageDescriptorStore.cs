/*
 * Persists one DtdPackageDescriptor through ObjectPersister in a file named
 * DtdPackageDescriptorStore.dat. The file sits in the connect service settings folder, optionally
 * under a component subfolder, or, through CreateForSessionId, in a session's extract folder.
 * Reads fall back to a placeholder descriptor, so GetDescriptorAsync never returns null.
 */
using System.IO;
using System.Reflection;
using System.Threading.Tasks;

using Serilog;

using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.Common.LocalSettings;

namespace Dratavo.Connect.Common.DeviceTypeDefinition
{
   public class DtdPackageDescriptorStore : ObjectPersister
    {
        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

        public DtdPackageDescriptorStore()
            : base(GetPath(), null, log: Log.Wrap())
        {
        }

        public DtdPackageDescriptorStore(string componentSettingSubFolder)
            : base(GetPath(componentSettingSubFolder), null, log: Log.Wrap())
        {
        }

        /// <summary>
        /// The bool only gives this overload a signature distinct from the public string
        /// constructor, so the argument is used as a full file path; its value is never read.
        /// </summary>
        private DtdPackageDescriptorStore(string fullFilePath, bool isFullFilePath)
            : base(fullFilePath, null, log: Log.Wrap())
        {
        }

        /// <summary>
        /// Uses the full file path under the session's extract folder as it is, without going
        /// through GetPath.
        /// </summary>
        public static DtdPackageDescriptorStore CreateForSessionId(string sessionId)
        {
            string filePathForSessionId = Path.Combine(Paths.GetPathDtdExtract(sessionId), "DtdPackageDescriptorStore.dat");
            return new DtdPackageDescriptorStore(filePathForSessionId, true);
        }

        public async Task<DtdPackageDescriptor> GetDescriptorAsync()
        {
            var descriptor = await this.ReadAsync<DtdPackageDescriptor>().ConfigureAwait(false);
            // A null read becomes a descriptor with ImportAt at DateTimeOffset.MinValue and
            // Version equal to UnknownDtdVersion, which callers can compare against to tell that
            // no import is recorded.
            if (descriptor == null)
            {
                descriptor = new DtdPackageDescriptor();
                descriptor.ImportAt = System.DateTimeOffset.MinValue;
                descriptor.Version =  DtdPackageDescriptor.UnknownDtdVersion;
            }

            return descriptor;
        }

        public async Task SaveDescriptorAsync(DtdPackageDescriptor descriptor)
        {
            await this.WriteAsync(descriptor).ConfigureAwait(false);
        }

        private static string GetPath(string componentSettingSubFolder = null)
        {
            return Path.Combine(Paths.GetPathSettingsForConnectService(componentSettingSubFolder), "DtdPackageDescriptorStore.dat");
        }
    }
}

/*
 * Reads the ONVIF-specific column of a bulk import CSV row into the settings object, taking the
 * HTTPS flag by header name when the file has a header row and by column position otherwise.
 * Returning false tells the base handler to skip the row.
 */
using System;
using System.Reflection;

using CsvHelper;

using Dratavo.IoT.Common.Logging;
using Dratavo.IoT.Protocols.Stacks.Base;

namespace Dratavo.IoT.Protocols.Stacks.Onvif
{
    public class OnvifBulkImportHandler : BaseBulkImportHandler<OnvifSettings>
    {
        protected override bool ConfigureSettings(CsvReader reader, OnvifSettings settings)
        {
            try
            {
                settings.UseHttps = FileHasHeader ? reader.GetField<bool>(Headers[3]) : reader.GetField<bool>(3);
                return true;
            }
            catch (CsvHelper.MissingFieldException)
            {
                // A row without the fourth column is still accepted, and UseHttps keeps whatever
                // value the settings already hold.
                return true;
            }
            catch (Exception ex)
            {
                Log.Warn("Exception when reading bulk import entry, so this row will be skipped", ex);
                return false;
            }
        }

        protected override string[] Headers { get; } =
        {
            "address",
            "username",
            "password",
            "useHttps"
        };

        private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(MethodBase.GetCurrentMethod()?.DeclaringType);
    }
}

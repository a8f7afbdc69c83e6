/*
 * Hands out named tracers backed by two separate log4net setups. Ordinary streams come from a
 * repository configured, and watched for changes, from the log4net config file in the installation
 * directory. The audit stream comes from its own repository, configured from the embedded XML,
 * which writes a size-rolled log under the LogPath property. Both setups, and the general tracer
 * used for warnings, are built on first request.
 */
using System;
using System.IO;
using Dratavo.CloudLink.Common.Trace;

namespace Dratavo.CloudLink.Administration
{
    public sealed class AdministrationTraceSupplier : IAppTracerSupplier
    {
        public const string AuditStream = "Audit";
        public const string GeneralStream = "General";
        public const string ErrorStream = "Error";

        private readonly Lazy<IAppTracerSupplier> _applicationTracerSupplier;
        private readonly Lazy<IAppTracer> _generalTrace;
        private readonly Lazy<IAppTracer> _auditTrace;
        
        // log4net-specific implementation specific


        private const string AuditLogConfiguration = @"<?xml version=""1.0"" encoding=""utf-8"" ?>
<log4net>

  <appender name=""LogFileAppender"" type=""log4net.Appender.RollingFileAppender"" >
    <File type=""log4net.Util.PatternString"" value=""%property{LogPath}\CloudLinkAdministrationAudit.log"" />
    <lockingModel type=""log4net.Appender.FileAppender+MinimalLock"" />
    <appendToFile value=""true"" />
    <rollingStyle value=""Size"" />
    <maxSizeRollBackups value=""2"" />
    <maximumFileSize value=""1MB"" />
    <staticLogFileName value=""true"" />
    <layout type=""log4net.Layout.PatternLayout"">
      <param name=""ConversionPattern"" value=""[%date{yyyy-MM-dd HH:mm:ss.fff}] %-5level (%thread): [%c] %message%newline""/>
    </layout>
  </appender>

  <root>
    <level value=""ALL"" />
    <appender-ref ref=""LogFileAppender"" />
  </root>

</log4net>"; // Note: indentation & formatting of this string is important! Do not change unless necessary.

        static AdministrationTraceSupplier()
        {
            // This runs before any instance exists, so LogPath is set before either repository is
            // configured, and the audit file's %property{LogPath} pattern resolves to the common
            // application data folder plus DRATAVO/CLA.
            log4net.GlobalContext.Properties["LogPath"] = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"DRATAVO/CLA");
        }

        public AdministrationTraceSupplier(IConfigurationSupplier configurationSupplier)
        {
            if (configurationSupplier == null)
            {
                throw new ArgumentNullException("configurationSupplier");
            }

            // Reading the log4net config file path is put off until a non-audit tracer or the
            // general warning tracer is first needed.
            _applicationTracerSupplier = new Lazy<IAppTracerSupplier>(() =>
            {
                var repositoryManager = new Log4NetRepositoryManager();
                repositoryManager.ConfigureAndWatch(configurationSupplier.GetLog4NetConfigFilePath());
                return repositoryManager.GetTracerSupplier();
            });

            _generalTrace = new Lazy<IAppTracer>(() => _applicationTracerSupplier.Value.Get(GeneralStream));

            _auditTrace = new Lazy<IAppTracer>(() =>
            {
                var repositoryManager = new Log4NetRepositoryManager();
                using (var stream = new MemoryStream())
                {
                    var streamWriter = new StreamWriter(stream);
                    streamWriter.Write(AuditLogConfiguration);
                    streamWriter.Flush();
                    // Writing left the position at the end, so the stream must be rewound here or
                    // Configure would read nothing.
                    stream.Position = 0;
                    repositoryManager.Configure(stream);
                }

                // The audit repository's tracer is fetched under the General name. What routes it
                // to the audit log file is the separate repository.
                return repositoryManager.GetTracerSupplier().Get(GeneralStream);
            });
        }

        public IAppTracer Get(string stream)
        {
            switch (stream)
            {
                case AuditStream:
                    return _auditTrace.Value;
                // A null name is logged as a warning on the general stream and gets a no-op tracer
                // instead of an exception.
                case null:
                    _generalTrace.Value.Warning("Null stream trace requested.");
                    return new NullAppTracer();
            }

            return _applicationTracerSupplier.Value.Get(stream);
        }
    }
}

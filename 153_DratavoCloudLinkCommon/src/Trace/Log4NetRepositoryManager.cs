using System;
using System.IO;
using log4net;
using log4net.Config;
using log4net.Core;

namespace Dratavo.CloudLink.Common.Trace
{
    /// <summary>
    /// Represents a co-ordinator responsible for managing the log4net repository.
    /// </summary>
    public sealed class Log4NetRepositoryManager
    {
        /// <summary>
        /// Static so that every manager instance, whatever its repository name, serialises the
        /// check-then-create sequence.
        /// </summary>
        private static readonly object Synchronization = new object();
        private readonly Lazy<string> _repository;

        /// <summary>
        /// Instantiates a logging repository coordinator.
        /// </summary>
        public Log4NetRepositoryManager() : this(Guid.NewGuid().ToString()) { }

        /// <summary>
        /// Instantiates a logging repository coordinator.
        /// </summary>
        /// <param name="repository">A repository name.</param>
        public Log4NetRepositoryManager(string repository)
        {
            Validate.NotNullOrWhiteSpace(repository, nameof(repository));
            // The repository is created on first use, not in the constructor, so merely
            // constructing a manager has no side effect on log4net.
            _repository = new Lazy<string>(() =>
            {
                InitializeRepository(repository);
                return repository;
            });
        }

        /// <summary>
        /// Applies the log4net configuration from a file.
        /// </summary>
        /// <param name="configurationFilePath">A log4net configuration file path.</param>
        public void Configure(string configurationFilePath)
        {
            Validate.FilePathExists(configurationFilePath, nameof(configurationFilePath));
            // Configuring touches the repository value, so the repository exists before
            // configuration is applied.
            XmlConfigurator.Configure(LogManager.GetRepository(_repository.Value), new FileInfo(configurationFilePath));
        }

        /// <summary>
        /// Applies the log4net configuration from a file and watches the file for any changes to reload the configuration.
        /// </summary>
        /// <param name="configurationFilePath">A log4net configuration file path.</param>
        public void ConfigureAndWatch(string configurationFilePath)
        {
            Validate.FilePathExists(configurationFilePath, nameof(configurationFilePath));
            // The file is watched after this call, and later edits reload the same repository.
            XmlConfigurator.ConfigureAndWatch(LogManager.GetRepository(_repository.Value), new FileInfo(configurationFilePath));
        }
        /// <summary>
        /// Applies log4net configuration from a stream
        /// </summary>
        /// <param name="xmlStream">A log4net configuration stream</param>
        public void Configure(Stream xmlStream)
        {
            Validate.NotNull(xmlStream, nameof(xmlStream));
            XmlConfigurator.Configure(LogManager.GetRepository(_repository.Value), xmlStream);
        }

        /// <summary>
        /// Instantiates a new log4net tracer.
        /// </summary>
        /// <param name="stream">A stream name.</param>
        /// <returns>A tracer based on the log4net library.</returns>
        public IAppTracer GetLog4NetTracer(string stream)
        {
            // Loggers are looked up by stream name inside this manager's repository, so identical
            // stream names in different managers stay separate.
            return new Log4NetAppTracer(stream, LogManager.GetLogger(_repository.Value, stream));
        }

        /// <summary>
        /// Instantiates a log4net supplier.
        /// </summary>
        /// <returns>A log4net supplier instance.</returns>
        public IAppTracerSupplier GetTracerSupplier()
        {
            // The supplier calls back into this manager, so it keeps the manager's repository
            // alive and shares its configuration.
            return new AppTracerSupplier(GetLog4NetTracer);
        }

        private static void InitializeRepository(string repository)
        {
            // Without the lock, two threads could both see the repository as missing, and the
            // second create would fail because the name already exists.
            lock (Synchronization)
            {
                var repositorySelector = LoggerManager.RepositorySelector;
                if (!repositorySelector.ExistsRepository(repository))
                {
                    LogManager.CreateRepository(repository);
                }
            }
        }
    }
}

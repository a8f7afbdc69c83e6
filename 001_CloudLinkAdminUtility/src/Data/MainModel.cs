/*
 * Holds one shared copy of the agent's configuration, opened from the agent's config file, and
 * exposes its sections and named service entries. Load must succeed before any section getter
 * returns data. Until then, or when the configuration has no backing file, every getter returns
 * null. Service entries are found in three steps: AgentHostSection, then
 * ServiceConfigurationSection, then a lookup by name. Save encrypts the "outbound" section before
 * writing the file.
 */
using System.Configuration;
using System.IO;
using System;
using System.Reflection;

using Dratavo.CloudLink.Abstractions.LegacyContracts.Configuration;
using Dratavo.CloudLink.Common.Config;
using Dratavo.CloudLink.Services.Configuration;
using Dratavo.CloudLinkAgent.NetCore.AppConfig;
using Dratavo.Utilities.Extensions;

namespace CloudLinkAdminUtility.Data
{
	/// <summary>
	/// Represents the main model of the CloudLinkAdminUtility application.
	/// </summary>
	public class MainModel
	{
		#region Constants

		public const string AgentServiceName = "CloudLink Agent Service";
		public const string AgentServiceDisplayName = "DRATAVO CloudLink Agent Service";
		public const string AgentServiceFileName = "Dratavo.CloudLink.GrpcServer.dll";
		public const string AgentServiceExeFileName = "Dratavo.CloudLink.GrpcServer.exe";
		/// <summary>
		/// These three names are the keys looked up in the "agent.host" section by the service
		/// configuration getters below.
		/// </summary>
		public const string RemoteContextServiceName = "RemoteContextService";
		public const string RemoteAdcsServiceName = "RemoteAdcsManagerService";
		public const string RemoteSecurityTokenServiceContextServiceName = "RemoteSecurityTokenServiceContext";

		#endregion

		private static MainModel _instance;

		/// <summary>
		/// Private, so Instance is the only way to get a MainModel.
		/// </summary>
		private MainModel()
		{
		}

		#region Properties

		/// <summary>
		/// Gets the singleton instance of the MainModel class.
		/// </summary>
		public static MainModel Instance
		{
			get
			{
				// The instance is created on first read and reused afterwards, so every caller
				// shares one Configuration.
				if (_instance == null)
				{
					_instance = new MainModel();
				}

				return _instance;
			}
		}

		public Configuration Configuration { get; set; }

		public ServiceConfigurationSection AgentHostSection
		{
			get
			{
				if (Configuration != null && Configuration.HasFile)
				{
					// The result is null when the section is missing or is not a
					// ServiceConfigurationSection.
					return Configuration.GetSection("agent.host") as ServiceConfigurationSection;
				}

				return null;
			}
		}

		public IServiceConfigurationSection ServiceConfigurationSection
		{
			get
			{
				// This returns the same object typed as the interface, or null under the same
				// conditions as AgentHostSection.
				if (AgentHostSection != null)
				{
					return AgentHostSection;
				}

				return null;
			}
		}

		public IServiceConfiguration RemoteContextServiceConfiguration
		{
			get
			{
				if (ServiceConfigurationSection != null)
				{
					// Each read repeats the section lookup, so a later Load is reflected without
					// caching.
					return ServiceConfigurationSection.GetServiceConfigurationByName(RemoteContextServiceName);
				}

				return null;
			}
		}

		public IServiceConfiguration RemoteAdcsManagerServiceConfiguration
		{
			get
			{
				if ((ServiceConfigurationSection) != null)
				{
					return ServiceConfigurationSection.GetServiceConfigurationByName(RemoteAdcsServiceName);
				}

				return null;
			}
		}

		public IServiceConfiguration RemoteSecurityTokenServiceContextConfiguration
		{
			get
			{
				if ((ServiceConfigurationSection) != null)
				{
					return ServiceConfigurationSection.GetServiceConfigurationByName(RemoteSecurityTokenServiceContextServiceName);
				}

				return null;
			}
		}

		public BrokerConfigurationCollection OutboundConfiguration
		{
			get
			{
				if (Configuration != null && Configuration.HasFile)
				{
					// The null-conditional gives null when "outbound" is missing or of another
					// type.
					return (Configuration.GetSection("outbound") as BrokerConfigurationSection)?.Brokers;
				}

				return null;
			}
		}

		public TransportConfigurationSection TransportConfigurationSection
		{
			get
			{
				if (Configuration != null && Configuration.HasFile)
				{
					// The agent reads its transport settings from the same "transport" section.
					return Configuration.GetSection("transport") as TransportConfigurationSection;
				}

				return null;
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// Loads the necessary configuration for the CloudLinkAdminUtility application.
		/// </summary>
		public void Load()
		{
			// If the executing assembly's directory is D, the file is D combined with
			// "Dratavo.CloudLink.GrpcServer.dll.config".
			string file = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetLocalPath())
				?? throw new InvalidOperationException("Unable to find path to Cloud Link Agent Service."), $"{AgentServiceFileName}.config");

			if (!File.Exists(file))
			{
				// The exception is thrown before Configuration is assigned, so any previously
				// loaded configuration stays in place.
				throw new ApplicationException("Unable to find configuration file '" + file + "'.");
			}

			ExeConfigurationFileMap executeFileMap = new ExeConfigurationFileMap { ExeConfigFilename = file };

			// ConfigurationUserLevel.None opens the mapped file directly, with no per-user
			// configuration layered on it.
			Configuration = ConfigurationManager.OpenMappedExeConfiguration(executeFileMap, ConfigurationUserLevel.None);
		}

		/// <summary>
		/// Saves the current configuration settings.
		/// </summary>
		public void Save()
		{
			if (Configuration != null)
			{
				var outbounds = Configuration.GetSection("outbound");
				// Protection is applied only once; a section that is already protected keeps its
				// provider.
				if (!outbounds.SectionInformation.IsProtected)
				{
					string nameProvider = typeof(ConfigurationCryptoProvider).Name;
					outbounds.SectionInformation.ProtectSection(nameProvider);
				}
				// Minimal writes only changed settings; passing true forces the write even when
				// nothing was modified.
				Configuration.Save(ConfigurationSaveMode.Minimal, true);
			}
		}

		#endregion
	}
}

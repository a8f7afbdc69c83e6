/*
 * Wires the "system" service into Unity and keeps the OAuth audiences in step with API client
 * changes. One RestMessenger instance is resolved and shared: it is registered as IMessenger and
 * IRestMessenger and captured by the IApiClientProvider factory. The provider's
 * "ApiClient.Created" and "ApiClient.Deleted" publishes then reach the subscriptions made in
 * ConfigureMessaging, which reload the audiences.
 */
using Unity;
using Unity.Injection;
using Dratavo.HelpDesk.Framework.Core.Configuration;
using Dratavo.HelpDesk.Framework.Core.Cryptography;
using Dratavo.HelpDesk.Framework.Messaging;
using Dratavo.HelpDesk.Framework.SelfHost;
using Dratavo.HelpDesk.Framework.SelfHost.Configuration;
using Dratavo.HelpDesk.Framework.Security.Models;
using Dratavo.HelpDesk.Framework.SystemManagement.Database.Interface;
using Dratavo.HelpDesk.Framework.SystemManagement.RestApi.Providers;

using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Dratavo.HelpDesk.Framework.SystemManagement.RestApi
{
	public class Startup : ServiceStartup
	{
		#region Constants

		public const string ServiceName = "system";

		#endregion Constants
		#region Properties
		public override string ConfigSectionName => ServiceName;

		public override bool UseDependencyResolver => true;

		public override IEnumerable<string> ConnectionStringNames => new[] { "SystemDatabaseConnection" };
		#endregion Properties

		[SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "This rule does not apply to Dependency Injection Bootstrapping (by definition they will couple classes)")]
		protected override void RegisterTypes(IUnityContainer container)
		{
			base.RegisterTypes(container);
			// Resolving once here, rather than registering a type, is what makes publisher and
			// subscriber the same object.
			var restMessenger = container.Resolve<RestMessenger>();
			container.RegisterInstance<IMessenger>(restMessenger);
			container.RegisterInstance<IRestMessenger>(restMessenger);
			// The connection string is read once at registration and fixed into every
			// ApiClientDataProvider the container builds.
			container.RegisterType<IApiClientDataProvider, ApiClientDataProvider>(new InjectionConstructor(container.Resolve<IConfigurationManager>().GetConnectionString("SystemDatabaseConnection")));
			container.RegisterType<ServiceConfigSection>(new InjectionFactory(c => c.Resolve<IConfigurationManager>().GetSection<ServiceConfigCollection>("services").GetConfig(ConfigSectionName)));
			container.RegisterType<IApiClientProvider>(
				new InjectionFactory(c =>
				{
					// The factory runs on each resolve, so each provider gets its own RsaKey built
					// from this name.
					var rsaKey = new RsaKey("Dratavo.ValraNix.System");
					var dataProvider = c.Resolve<IApiClientDataProvider>();
					return new DefaultApiClientProvider(rsaKey, dataProvider, restMessenger);
				}));

			#region Controller Setup
			container.RegisterType<Controllers.ApiClientController>();
			container.RegisterType<Controllers.ServiceManagerController>();
			#endregion Controller Setup
		}

		protected override void ConfigureMessaging()
		{
			var messenger = Container.Resolve<IMessenger>();

			messenger.Subscribe<object>("ApiClient.Created", OperationMessageHandler);
			messenger.Subscribe<object>("ApiClient.Deleted", OperationMessageHandler);
		}

		/// <summary>
		/// Any created or deleted message reloads audiences from the current OAuthConfigSection and
		/// reports Completed regardless of the message content.
		/// </summary>
		private ResponseStatus OperationMessageHandler(IMessage<object> message)
		{
			var authConfig = Container.Resolve<OAuthConfigSection>();
			LoadAudiences(authConfig);
			return ResponseStatus.Completed;
		}
	}
}

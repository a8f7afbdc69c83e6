/*
 * Runs a one-off migration of user information from the command line. Main reads the switches,
 * validates the server connection string, and derives three connection strings for the ticket,
 * reporter and activity databases; with the single-database switch, all three point at one
 * database. These strings live in static fields that RegisterTypes reads, so Main must set them
 * before building the Unity container. The container then resolves UserInfoMigration and runs it.
 * Errors raised before that point, such as bad arguments or a bad connection string, reach the
 * unhandled-exception handler, which prints help and exits.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Globalization;
using Dratavo.HelpDesk.Service.Activity.Database.Interface;
using Dratavo.HelpDesk.Service.Ticket.Database.Interface;
using Dratavo.HelpDesk.Service.UserInfo.Database.Interface;
using Dratavo.HelpDesk.Service.UserInfo.RestApi.Controllers;
using Unity;
using Unity.Injection;
using Log4NetLogManager = log4net.LogManager;
using Dratavo.HelpDesk.Framework.Client.MobiControl;
using Dratavo.HelpDesk.Service.Contracts.Account;
using Dratavo.HelpDesk.Framework.SelfHost.LifetimeManagers;
using Dratavo.HelpDesk.Service.UserInfo.RestApi.Providers;
using System.Security.Claims;
using System.Security.Principal;
using System.Threading;
using Dratavo.HelpDesk.Framework.Security.Models;
using Dratavo.HelpDesk.Utility.DatabaseMigration.Providers;

namespace Dratavo.HelpDesk.Utility.DatabaseMigration
{
    /// <summary>
    /// Main program for the database migration tool
    /// </summary>
    internal class Program
    {
        
        #region Fields

        private static readonly log4net.ILog Log = Log4NetLogManager.GetLogger(typeof(Program));

        /// <summary>
        /// Fixed database names, used after any prefix from the -p switch; the single-database name
        /// replaces all three when -s is "y".
        /// </summary>
        private const string _ticketInitialCatalog = "ValraNixTicket";
        private const string _reporterInitialCatalog = "ValraNixReporter";
        private const string _activityInitialCatalog = "ValraNixActivity";
        private const string _singleDbInitialCatalog = "ValraNix";

        /// <summary>
        /// Written once by Main and read by RegisterTypes, whose InjectionConstructor registrations
        /// capture the values current at registration time.
        /// </summary>
        private static string _ticketConnectionString;
        private static string _reporterConnectionString;
        private static string _activityConnectionString;
        private static SqlConnectionStringBuilder _connectionStringBuilder;

        #endregion

        #region Methods
        private static int Main(String[] args)
        {
            log4net.Config.XmlConfigurator.Configure();
            // Registered before any argument checks so that the exceptions thrown below are logged
            // and end the process through UnhandledException instead of the default crash output.
            AppDomain.CurrentDomain.UnhandledException += UnhandledException;
            
            if (args.Length < 1)
            {
                throw new InvalidOperationException(string.Format(CultureInfo.CurrentCulture, Properties.Resources.InvalidArguments, "none given"));
            }

            string connectionString = string.Empty;
            string singleDbString = string.Empty;
            string prefixForInitialCatalog = string.Empty;

            // The value of a switch is the argument after it, and an empty string if the switch is
            // last; tokens that match no case fall through the switch and are ignored.
            for (var i = 0; i < args.Length; i++)
            {
                var param = args[i].Trim();
                var value = string.Empty;
                if (i + 1 < args.Length)
                {
                    value = args[i + 1];
                }

                // Every "-" and "/" is stripped, so "-c", "--conn" and "/c" all match; the match
                // itself is case-sensitive, so "-C" is ignored.
                switch (param.Replace("-", string.Empty).Replace("/", string.Empty))
                {
                    case "h":
                    case "?":
                    case "help":
                        {
                            PrintHelp();
                            // Help returns at once, even if other switches appear later in the
                            // list.
                            return 0;
                        }

                    case "c":
                    case "conn":
                        {
                            connectionString = value;
                        }
                        break;

                    case "singleDb":
                    case "s":
                        {
                            singleDbString = value;
                        }
                        break;

                    case "prefix":
                    case "p":
                        {
                            prefixForInitialCatalog = value.Trim();
                        }
                        break;
                }
            }

            // The connection string is the only required switch; its absence is reported with the
            // switch names as the format argument.
            if (string.IsNullOrEmpty(connectionString))
            {
                throw new InvalidOperationException(string.Format(CultureInfo.CurrentCulture, Properties.Resources.ConnectonStringMissing, "-c|--conn"));
            }

            // Parsing checks the keys and values before any database use; the builder's
            // ConnectionString output, not the raw input, is the base of each derived string.
            _connectionStringBuilder = ParseConnectionString(connectionString);
            // Only "y", in any case, turns on the single database; "yes" or "true" leave the three
            // separate databases in use.
            bool isSingleDbString = !string.IsNullOrEmpty(singleDbString) && singleDbString.Equals("y", StringComparison.OrdinalIgnoreCase);

            // The catalog is appended as text after the builder's output, so the prefix is put
            // directly in front of the fixed name. For example, prefix "Test" gives "Initial
            // Catalog=TestValraNixTicket". If the input string already has an Initial
            // Catalog, the appended one comes later in the string and takes its place.
            var initialCatalogWithPrefix = ";Initial Catalog=" + prefixForInitialCatalog;
            // For example, with -s y and -p Dev, all three fields end in "Initial
            // Catalog=DevValraNix".
            _ticketConnectionString = !isSingleDbString ?
                _connectionStringBuilder.ConnectionString + initialCatalogWithPrefix + _ticketInitialCatalog
                : _connectionStringBuilder.ConnectionString + initialCatalogWithPrefix + _singleDbInitialCatalog;
            _reporterConnectionString = !isSingleDbString ? 
                _connectionStringBuilder.ConnectionString + initialCatalogWithPrefix + _reporterInitialCatalog
                : _connectionStringBuilder.ConnectionString + initialCatalogWithPrefix + _singleDbInitialCatalog;
            _activityConnectionString = !isSingleDbString ? 
                _connectionStringBuilder.ConnectionString + initialCatalogWithPrefix + _activityInitialCatalog
                : _connectionStringBuilder.ConnectionString + initialCatalogWithPrefix + _singleDbInitialCatalog;

            var container = new UnityContainer();
            // Must run after the three connection strings are assigned, since the registrations
            // read the static fields when they are made.
            RegisterTypes(container);
            
            try
            {
                // Resolving builds the whole dependency graph, so a registration or constructor
                // failure is also caught below and turns into exit code -1, like a failure inside
                // Execute.
                UserInfoMigration migration = container.Resolve<UserInfoMigration>();
                Log.Info("Starting the migration of user information...");
                migration.Execute();
            }
            catch (Exception ex)
            {
                Log.Error("Migration of user data failed: ", ex);
                return -1;
            }

            Log.Info("Finished the migration of user information...");
            return 0;
        }

        /// <summary>
        /// Registers the types.
        /// </summary>
        /// <param name="container">The container.</param>
        protected static void RegisterTypes(IUnityContainer container)
        {
            // NOTE: FOLLOWING SORT ORDER SPECIFIED. DON'T REMOVE THIS COMMENT.

            // Ticket RestAPI services and helpers
            container.RegisterType(typeof(IIncidentTicketDataWrapper), typeof(DefaultIncidentTicketDataWrapper),
                new InjectionConstructor(_ticketConnectionString));

            container.RegisterType(typeof(IUserInfoDataProvider),
                typeof(UserInfoDataProvider), new InjectionConstructor(_reporterConnectionString));

            // The three activity providers share one connection string, which is the single
            // database when -s y is given.
            container.RegisterType<IActivityDataProvider, ActivityDataProvider>(new InjectionConstructor(_activityConnectionString));
            container.RegisterType<IInboundEmailActivityDataProvider, InboundEmailActivityDataProvider>(new InjectionConstructor(_activityConnectionString));
            container.RegisterType<IActivityEmailAddressDataProvider, ActivityEmailAddressDataProvider>(new InjectionConstructor(_activityConnectionString));
            // The factory reads Thread.CurrentPrincipal at each resolve, not at registration, and
            // returns its Identity as the ClaimsIdentity.
            container.RegisterType<ClaimsIdentity>(new InjectionFactory(c => Thread.CurrentPrincipal.Identity));
            container.RegisterType<MCSession>(new InjectionFactory(c => new MCSession { SessionId = "fake session id", AuthToken = "fake auth token" }));
            // Unity 5 refuses a type mapping together with a factory, so the factory alone builds the client.
            container.RegisterType<IMcPublicService>(new InjectionFactory(c => new McPublicServiceClient(new RestApiConfigSection())));
            container.RegisterType<IMcPrivateService>(new InjectionFactory(c => new McPrivateServiceClient(new RestApiConfigSection())));

            // TimeSpan(0, 0, 0, 5000) is days, hours, minutes and seconds, so the cache period is
            // 5000 seconds, about 83 minutes.
            var cacheStorage = new MemoryCacheStorage(new TimeSpan(0, 0, 0, 5000), false);
            var cacheLifetimeManager = new CacheLifetimeManager(cacheStorage);
            // One shared instance, so every type that takes CacheLifetimeManager gets the same
            // cache storage.
            container.RegisterInstance(cacheLifetimeManager);

            container.RegisterType<IAutogenerateUserProvider, AutogenerateUserProvider>();
            container.RegisterType<IExternalUserInfoProvider, ExternalUserInfoProvider>();
            container.RegisterType<IFilterUserInfoProvider, FilterUserInfoProvider>();
            container.RegisterType<IUserInfoProvider, UserInfoProvider>();
            container.RegisterType<IAutogenerateUserProvider, AutogenerateUserProvider>();

            // The three migration providers get their data wrappers and user providers from the
            // registrations above.
            container.RegisterType<IUserInfoMigrationProvider, UserInfoMigrationProvider>();
            container.RegisterType<ITicketMigrationProvider, TicketMigrationProvider>();
            container.RegisterType<IActivityMigrationProvider, ActivityMigrationProvider>();

            // Like the ClaimsIdentity factory, this reads the thread's current principal each time
            // it is resolved.
            container.RegisterType<IPrincipal>(new InjectionFactory(c => Thread.CurrentPrincipal));

            container.RegisterType<UserInfoMigration>();
            // The three parameter types select which UserInfoController constructor Unity calls,
            // and each argument is resolved from this container.
            container.RegisterType<UserInfoController>(new InjectionConstructor(
                typeof(IUserInfoProvider),
                typeof(IAutogenerateUserProvider),
                typeof(CacheLifetimeManager)));
        }

        /// <summary>
        /// Logs the exception, writes its message to the console, prints the syntax help, and ends
        /// the process with the exception's HResult as exit code, or -1 when the exception object
        /// is null.
        /// </summary>
        private static void UnhandledException(Object sender, UnhandledExceptionEventArgs args)
        {
            Log.Error("An Unexpected error occurred.", (Exception)args.ExceptionObject);
            Log.ErrorFormat("Runtime Terminating: {0}.", args.IsTerminating);

            var exception = (Exception)args.ExceptionObject;
            var hresult = -1;
            if (exception != null)
            {
                hresult = exception.HResult;
                Console.WriteLine(exception.Message + Environment.NewLine);
            }

            PrintHelp();
            Environment.Exit(hresult);
        }

        private static void PrintHelp()
        {
            // The tab character is supplied as the first format argument of the syntax text.
            var helpText = string.Format(CultureInfo.CurrentCulture, Properties.Resources.CommandSyntax, '\t');
            Console.WriteLine(helpText);
        }
        /// <summary>
        /// Turns the three exception types the builder can throw for bad input into
        /// InvalidOperationException, whose message names the -c switch. Any other exception type
        /// passes through unchanged. Either way, the exception reaches the unhandled-exception
        /// handler, because Main calls this outside its try block.
        /// </summary>
        private static SqlConnectionStringBuilder ParseConnectionString(string connectionString)
        {
            try
            {
                return new SqlConnectionStringBuilder(connectionString);
            }
            catch (KeyNotFoundException ex)
            {
                Log.Error("Invalid key name within connection string.", ex);
                throw new InvalidOperationException(string.Format(CultureInfo.CurrentCulture, Properties.Resources.InvalidConnectionString, "-c"));
            }
            catch (FormatException ex)
            {
                Log.Error("Invalid value within the connection string.", ex);
                throw new InvalidOperationException(string.Format(CultureInfo.CurrentCulture, Properties.Resources.InvalidConnectionString, "-c"));
            }
            catch (ArgumentException argException)
            {
                Log.Error("The connection string is invalid.", argException);
                throw new InvalidOperationException(string.Format(CultureInfo.CurrentCulture, Properties.Resources.InvalidConnectionString, "-c"));
            }
        }
        #endregion
    }
}

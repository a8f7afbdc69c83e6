using System.Net.Security;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading.RateLimiting;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.HttpOverrides;
using Microsoft.AspNetCore.RateLimiting;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Configuration;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.JsonXmlUtilities;
using Dratavo.Connect.Common.JsonXmlUtilities.BaseObjects;
using Dratavo.Connect.Common.JsonXmlUtilities.Encryption;
using Dratavo.Connect.Common.JsonXmlUtilities.HelloObject;
using Dratavo.Connect.Common.JsonXmlUtilities.Pages;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.Common.TasksTools;
using Dratavo.Connect.Protocols.Model.Common;
using Dratavo.Connect.Protocols.Model.Common.Constants;
using Dratavo.Connect.Protocols.Stacks.Base;
using Dratavo.Connect.Protocols.Stacks.Base.ParserObjects;
using Dratavo.Connect.Protocols.Stacks.Base.Statistics;
using Dratavo.Connect.Protocols.Stacks.Rest.AppSettings;
using Dratavo.Connect.Protocols.Stacks.Rest.Authorization;
using Dratavo.Connect.Protocols.Stacks.Rest.Configuration;
using Dratavo.Connect.Protocols.Stacks.Rest.Configurations;
using Dratavo.Connect.Protocols.Stacks.Rest.Controllers;
using Dratavo.Connect.Protocols.Stacks.Rest.Exceptions;
using Dratavo.Connect.Protocols.Stacks.Rest.Processors;
using Dratavo.Connect.Protocols.Stacks.Rest.Protocol;
using Dratavo.Connect.Protocols.Stacks.Rest.System.Authentication;
using Dratavo.Connect.Protocols.Stacks.Rest.System.Certificates;
using Dratavo.Connect.Protocols.Stacks.Rest.Utilities;
using Dratavo.Connect.Protocols.Utilities.Bindings.Httpb;
using Dratavo.Connect.Protocols.Utilities.MDNSLocatorSandBox;
using Dratavo.Connect.Protocols.Utilities.PACommon;
using Dratavo.Connect.Protocols.Utilities.PACommon.EntConnJsonObjects;
using Dratavo.Connect.Protocols.Utilities.Security.Pfx;
using Dratavo.Connect.Protocols.Utilities.TelemetryCommon;
using Dratavo.Connect.Protocols.WifiDeviceAdapter;
using Dratavo.PrintServer.Common.LanguageConverter;
using System;
using System.Threading.Tasks;

namespace Dratavo.Connect.Protocols.Stacks.Rest
{
    /// <summary>
    /// Process entry point. All setup and hosting live in RestProgram.
    /// </summary>
    internal class Program
    {
        /// <summary>
        /// Main returns the Task, so an exception escaping RunAsync fails the process instead of
        /// being lost. The console host has no synchronization context to resume on.
        /// </summary>
        private static async Task Main(string[] args) => await new RestProgram().RunAsync(args).ConfigureAwait(false);
    }
}

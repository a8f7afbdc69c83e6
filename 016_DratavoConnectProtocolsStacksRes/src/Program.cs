/*
 * Entry point of the REST protocol stack process: Main builds a new RestProgram, passes it the
 * command-line arguments unchanged and awaits RunAsync. The process therefore ends only when that
 * task completes.
 */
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
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.Common.TasksTools;
using Dratavo.Connect.Protocols.Stacks.Base;
using Dratavo.Connect.Protocols.Stacks.Base.ParserObjects;
using Dratavo.Connect.Protocols.Stacks.Base.Statistics;
using Dratavo.Connect.Protocols.Stacks.Rest.Configurations;
using Dratavo.Connect.Protocols.Stacks.Rest.Utilities;
using Dratavo.Connect.Protocols.Utilities.PACommon;
using Dratavo.PrintServer.Common.LanguageConverter;
using System;
using System.Threading.Tasks;

namespace Dratavo.Connect.Protocols.Stacks.Rest
{
    internal class Program
    {
        /// <summary>
        /// ConfigureAwait(false) means the code after RunAsync does not need to resume on a
        /// captured context. Any exception RunAsync throws propagates out of Main.
        /// </summary>
        private static async Task Main(string[] args) => await new RestProgram().RunAsync(args).ConfigureAwait(false);
    }
}

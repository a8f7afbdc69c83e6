using System;
using System.Configuration;
using Dratavo.HelpDesk.Framework.Client.MobiControl;
using Dratavo.HelpDesk.Framework.Messaging;
using Dratavo.HelpDesk.Framework.Messaging.Configuration;
using Dratavo.HelpDesk.Framework.Security;
using Dratavo.HelpDesk.Framework.Security.Models;

namespace Dratavo.HelpDesk.Framework.TestDriver
{
    /// <summary>
    ///   publish CONFIG CLIENTID SECRET NAME TEXT   publishes {"Text": TEXT} with the "messaging" section of CONFIG, prints the ResponseStatus as a number
    ///   mc BASEURI CLIENTID SECRET USER PASSWORD DEVICE   gets a token from the device-management server, then the device
    /// Prints the outcome on the last line.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            try
            {
                var audience = new JwtAudience { ClientId = args[2], Base64Secret = args[3] };
                if (args[0] == "publish")
                {
                    var config = ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = args[1] }, ConfigurationUserLevel.None);
                    using (var messenger = new RestMessenger(audience, (MessagingConfigSection)config.GetSection("messaging"), null))
                    {
                        Console.WriteLine((int)messenger.Publish(args[4], new TextMessage { Text = args[5] }).Result);
                    }
                }
                else
                {
                    using (var client = new McPublicServiceClient(new RestApiConfigSection { Name = "mc", BaseUri = args[1] }))
                    {
                        var token = client.RequestToken(audience, args[4], args[5]).Result;
                        client.Connection.ApplyToken(token.Token);
                        Console.WriteLine(client.GetDevice(args[6]).Result.DeviceName);
                    }
                }

                return 0;
            }
            catch (AggregateException exception) when (exception.InnerException is RestRequestException)
            {
                Console.WriteLine("RestRequestException " + ((RestRequestException)exception.InnerException).StatusCode);
                return 1;
            }
        }

        public class TextMessage
        {
            public string Text { get; set; }
        }
    }
}

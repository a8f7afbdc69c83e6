/*
 * Loads the watched-service list from the config section "ListOfServicesToWatch", whose handler
 * builds a List of ServiceConfig.
 */
using System.Collections.Generic;
using System.Configuration;

namespace Dratavo.IoT.Watchdog.Configuration
{
    class ConfigHelper
    {        
        //This gets populated in Form1.
        public static List<ServiceConfig> Services { get; set; }

        public static void Initialize()
        {            
            // The "as" cast yields null when the section is absent or comes back as another type,
            // and Form1 reads Services right after this call.
            Services = ConfigurationManager.GetSection("ListOfServicesToWatch") as List<ServiceConfig>;
        }

    }
}

using System;
using Dratavo.SurfBrowser.WindowsModern.Model.Configuration;

namespace Dratavo.SurfBrowser.WindowsModern.Abstractions
{
    /// <summary>
    /// Holds the configuration payload the device agent sends, and tells when it changes.
    /// </summary>
    public interface ISurfPayloadService
    {
        /// <summary>
        /// Raised each time a new payload has been taken in.
        /// </summary>
        event EventHandler PayloadConfigurationChanged;

        /// <summary>
        /// The last payload taken in, or null while none has arrived.
        /// </summary>
        SurfConfiguration GetPayloadConfig();

        /// <summary>
        /// Takes in a payload (JSON) received from the agent and raises PayloadConfigurationChanged.
        /// </summary>
        void SetPayloadConfig(string payload);
    }
}

/*
 * Carries the outcome of registering API instances, with a derived Success flag and a list of
 * instance addresses that could not be reached.
 */
using System.Collections.Generic;

namespace Dratavo.Connect.Protocols.Utilities.PACommon
{
    public class AddInstanceCredentialsResult
    {
        public bool NoInstancesToRegister { get; set; }
        public bool InstancesHaveValidFormat { get; set; }
        public IList<string> UnreachableApiInstanceAddresses { get; set; } = new List<string>(); 

        /// <summary>
        /// Nothing to register, or instances of a valid format.
        /// </summary>
        public bool Success => NoInstancesToRegister || InstancesHaveValidFormat;

        private string message;

        public string Message
        {
            // A message that was set explicitly wins. Otherwise a failed result gets a fixed error
            // text and a successful one gets null.
            get => message ?? (Success ? null : "API instance settings are not valid");
            set => message = value;
        }

        public bool ProtocolDefinitionsProcessedSuccessfully { get; set; }
    }
}

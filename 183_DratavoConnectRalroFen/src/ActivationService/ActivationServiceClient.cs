// The svcutil client of the activation service (Reference1.cs holds its contract): declared nowhere in
// the tree; written after LocationServiceClient, the client generated beside it for the same host.
namespace Dratavo.Connect.RalroFen.ActivationService {
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class ActivationServiceClient : System.ServiceModel.ClientBase<Dratavo.Connect.RalroFen.ActivationService.IActivationService>, Dratavo.Connect.RalroFen.ActivationService.IActivationService {
        
        /// <summary>
        /// Uses the built-in binding and address; the endpoint name is the single
        /// EndpointConfiguration member.
        /// </summary>
        public ActivationServiceClient() : 
                base(ActivationServiceClient.GetDefaultBinding(), ActivationServiceClient.GetDefaultEndpointAddress()) {
            this.Endpoint.Name = EndpointConfiguration.BasicHttpBinding_IActivationService.ToString();
        }
        
        /// <summary>
        /// Lets a caller supply another binding or address, for example a test host.
        /// </summary>
        public ActivationServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        /// <summary>
        /// Each operation forwards to the channel and returns its task unchanged. Faults surface
        /// when the task is awaited.
        /// </summary>
        public System.Threading.Tasks.Task<Dratavo.Connect.RalroFen.ActivationService.License> GetLicenseAsync(Dratavo.Connect.RalroFen.ActivationService.McInstallationData installationData) {
            return base.Channel.GetLicenseAsync(installationData);
        }
        
        public System.Threading.Tasks.Task<Dratavo.Connect.RalroFen.ActivationService.Check4UpdateInfo> CheckForLicenseUpdateAsync(Dratavo.Connect.RalroFen.ActivationService.McInstallationData installationData) {
            return base.Channel.CheckForLicenseUpdateAsync(installationData);
        }
        
        public System.Threading.Tasks.Task<Dratavo.Connect.RalroFen.ActivationService.License> ReportLicenseKeyFailureAsync(Dratavo.Connect.RalroFen.ActivationService.McInstallationData installationData, Dratavo.TelnoNex.DraveNia.ActivationService.LicenseKeyFailureInfo failureInfo) {
            return base.Channel.ReportLicenseKeyFailureAsync(installationData, failureInfo);
        }
        
        public System.Threading.Tasks.Task<Dratavo.TelnoNex.DraveNia.SignedData> ReportLicenseKeyIssueAsync(Dratavo.Connect.RalroFen.ActivationService.McInstallationData installationData, Dratavo.TelnoNex.DraveNia.ActivationService.LicenseKeyFailureInfo failureInfo) {
            return base.Channel.ReportLicenseKeyIssueAsync(installationData, failureInfo);
        }
        
        public System.Threading.Tasks.Task<Dratavo.TelnoNex.DraveNia.SignedData> GetLicenseDataAsync(Dratavo.Connect.RalroFen.ActivationService.McInstallationData installationData) {
            return base.Channel.GetLicenseDataAsync(installationData);
        }
        
        public System.Threading.Tasks.Task<Dratavo.TelnoNex.DraveNia.SignedData> CheckForLicenseUpdateDataAsync(Dratavo.Connect.RalroFen.ActivationService.McInstallationData installationData) {
            return base.Channel.CheckForLicenseUpdateDataAsync(installationData);
        }
        
        public System.Threading.Tasks.Task<Dratavo.TelnoNex.DraveNia.ActivationService.LicenseCheckResult> CheckLicenseAsync(Dratavo.TelnoNex.DraveNia.ActivationService.LicenseInfo licenseInfo) {
            return base.Channel.CheckLicenseAsync(licenseInfo);
        }
        
        private static System.ServiceModel.Channels.Binding GetDefaultBinding() {
            System.ServiceModel.BasicHttpBinding result = new System.ServiceModel.BasicHttpBinding();
            // MaxBufferSize and MaxReceivedMessageSize are both int.MaxValue. A buffered
            // BasicHttpBinding requires the two to be equal.
            result.MaxBufferSize = int.MaxValue;
            // Reader quotas are at their maximum, so large license payloads are not cut off by XML
            // limits.
            result.ReaderQuotas = System.Xml.XmlDictionaryReaderQuotas.Max;
            result.MaxReceivedMessageSize = 2147483647;
            // Cookies set by the service are kept for later calls on this client instance.
            result.AllowCookies = true;
            // Transport security requires an https address, which the default endpoint uses.
            result.Security.Mode = System.ServiceModel.BasicHttpSecurityMode.Transport;
            return result;
        }
        
        private static System.ServiceModel.EndpointAddress GetDefaultEndpointAddress() {
            return new System.ServiceModel.EndpointAddress("https://activation.example/McActivation/ActivationService.svc");
        }
        
        /// <summary>
        /// The member name becomes Endpoint.Name in the default constructor.
        /// </summary>
        public enum EndpointConfiguration {
            
            BasicHttpBinding_IActivationService,
        }
    }
}

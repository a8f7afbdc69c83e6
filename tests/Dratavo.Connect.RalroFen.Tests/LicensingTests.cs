using System;
using System.IO;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.Text;
using System.Threading.Tasks;
using Dratavo.Connect.RalroFen.ActivationService;
using Dratavo.Connect.RalroFen.Licensing;
using Dratavo.TelnoNex.DraveNia;
using Xunit;
using LicenseData = Dratavo.TelnoNex.DraveNia.ActivationService.LicenseData;
using ServerError = Dratavo.Connect.RalroFen.ActivationService.ServerError;

namespace Dratavo.Connect.RalroFen.Tests
{
    public class LicensingTests
    {
        /// <summary>
        /// With no service client, only offline licence file parsing is exercised.
        /// </summary>
        private static readonly DratavoActivationServiceClient OfflineClient = new DratavoActivationServiceClient(null);

        private static string Serialize<T>(T value)
        {
            using var stream = new MemoryStream();
            new DataContractSerializer(typeof(T)).WriteObject(stream, value);
            return Encoding.UTF8.GetString(stream.ToArray());
        }

        [Fact]
        public void Licence_file_with_a_bad_signature_is_refused()
        {
            // 1000 device licences must not be granted by this file.
            var licenseData = Serialize(new LicenseData { RegistrationCode = "RC-1", InstallationId = Guid.NewGuid(), DeviceLicenses = 1000 });
            // A signature that is not base32 cannot even be decoded.
            var file = Serialize(new SignedData { Data = licenseData, Signature = "not-base32" });

            Assert.False(OfflineClient.TryParseLicenseFile(file, out var licenseInformation));
            Assert.Null(licenseInformation);

            // A well-formed but forged signature: no embedded key verifies it (off Windows the CAPI provider is missing and throws).
            var forged = Serialize(new SignedData { Data = licenseData, Signature = Cripter.Encode(new byte[40]) });
            bool accepted;
            // An exception while verifying counts as a refusal.
            try { accepted = OfflineClient.TryParseLicenseFile(forged, out _); } catch (Exception) { accepted = false; }
            Assert.False(accepted);
        }

        [Fact]
        public void McActivation_licence_file_is_refused_without_a_valid_signature_and_unknown_formats_are_refused()
        {
            const string attributes = "<LicenseAttributes><RegistrationCode>RC-1</RegistrationCode><DeviceLicenses>1000</DeviceLicenses></LicenseAttributes>";
            // An all-zero signature is well formed but verifies under no key.
            var forged = "<MCActivation>" + attributes + "<Signature>" + Cripter.Encode(new byte[40]) + "</Signature></MCActivation>";
            var unsigned = "<MCActivation>" + attributes + "</MCActivation>";

            Assert.False(OfflineClient.TryParseLicenseFile(forged, out var fromForged));
            Assert.Null(fromForged);
            // An MCActivation file with no signature is refused just the same.
            Assert.False(OfflineClient.TryParseLicenseFile(unsigned, out _));
            // An unknown root element is refused.
            Assert.False(OfflineClient.TryParseLicenseFile("<License>RC-1</License>", out _));
        }

        [Fact]
        public async Task Online_activation_fails_against_the_refusing_activation_service()
        {
            // The ServerError namespace must match the data contract, or the detail does not
            // deserialize and FaultException<ServerError> is never thrown.
            const string fault =
                "<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Body><s:Fault>" +
                "<faultcode>s:Client</faultcode><faultstring>Registration code has been decommissioned</faultstring>" +
                "<detail><ServerError xmlns=\"http://schemas.datacontract.org/2004/07/Dratavo.MobiControl.DratavoServicesContracts\">" +
                "<Data i:nil=\"true\" xmlns:i=\"http://www.w3.org/2001/XMLSchema-instance\"/><LogText>refused</LogText><Text>Registration code has been decommissioned</Text></ServerError>" +
                "</detail></s:Fault></s:Body></s:Envelope>";
            // Every request gets this same 500 fault, whichever operation is called.
            using var server = new LocalHttpServer(500, "text/xml; charset=utf-8", fault);
            var service = new ActivationServiceClient(new BasicHttpBinding(), new EndpointAddress(server.Address + "McActivation/ActivationService.svc"));
            var client = new DratavoActivationServiceClient(service);
            var installationId = Guid.NewGuid().ToString();

            var registerFault = await Assert.ThrowsAsync<FaultException<ServerError>>(() => client.RegisterLicenseAsync("RC-1", installationId, "2025.0"));
            Assert.Equal("refused", registerFault.Detail.LogText);
            // The request body has to carry the registration code and the installation id.
            Assert.Contains("RC-1", server.LastBody);
            Assert.Contains(installationId, server.LastBody);

            await Assert.ThrowsAsync<FaultException<ServerError>>(() => client.GetLicenseInformationAsync("RC-1", installationId, "2025.0"));
            // The operation name is looked for in both the body and the URL of the latest request.
            Assert.Contains("GetLicenseData", server.LastBody + server.LastUrl);
        }
    }
}

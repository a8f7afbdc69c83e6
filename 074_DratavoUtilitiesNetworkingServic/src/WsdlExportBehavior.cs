/*
 * Makes WSDL metadata advertise a fixed, configured endpoint address instead of the address the
 * hosting endpoint would report. The constructor checks and stores the address. WCF later calls
 * ExportEndpoint during metadata export, where that address replaces the endpoint's address and
 * the location of the SOAP address bindings on the WSDL port.
 */
namespace Dratavo.Utilities.Networking.ServiceModel
{
    using System;
    using System.Linq;

    using Dratavo.Utilities.Extensions;

    public class WsdlExportBehavior : System.ServiceModel.Description.IEndpointBehavior, System.ServiceModel.Description.IWsdlExportExtension
    {
        private readonly string _endpointAddress;

        /// <summary>
        /// Throws ArgumentNullException for null or empty input and ArgumentException for a
        /// relative URI such as "/svc". The parsed Uri is discarded and the original string is
        /// kept.
        /// </summary>
        public WsdlExportBehavior(string endpointAddress)
        {
            if (string.IsNullOrEmpty(endpointAddress))
            {
                throw new ArgumentNullException("endpointAddress");
            }

            Uri uriAddress;
            if (!Uri.TryCreate(endpointAddress, UriKind.Absolute, out uriAddress))
            {
                throw new ArgumentException("Endpoint Address is not a valid Uri!");
            }

            _endpointAddress = endpointAddress;
        }

        /// <summary>
        /// The behavior hooks here and ExportContract are left empty, so only ExportEndpoint
        /// changes anything.
        /// </summary>
        public void AddBindingParameters(System.ServiceModel.Description.ServiceEndpoint endpoint, System.ServiceModel.Channels.BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyClientBehavior(System.ServiceModel.Description.ServiceEndpoint endpoint, System.ServiceModel.Dispatcher.ClientRuntime clientRuntime)
        {
        }

        public void ApplyDispatchBehavior(System.ServiceModel.Description.ServiceEndpoint endpoint, System.ServiceModel.Dispatcher.EndpointDispatcher endpointDispatcher)
        {
        }

        public void Validate(System.ServiceModel.Description.ServiceEndpoint endpoint)
        {
        }

        public void ExportContract(System.ServiceModel.Description.WsdlExporter exporter, System.ServiceModel.Description.WsdlContractConversionContext context)
        {
        }

        public void ExportEndpoint(System.ServiceModel.Description.WsdlExporter exporter, System.ServiceModel.Description.WsdlEndpointConversionContext context)
        {
            context.Endpoint.Address = new System.ServiceModel.EndpointAddress(_endpointAddress);

            var soapAddressBindings = context.WsdlPort.Extensions.OfType<System.Web.Services.Description.SoapAddressBinding>().ToArray();
            // OfType also matches SOAP 1.2 bindings, because Soap12AddressBinding derives from
            // SoapAddressBinding. A port with no SOAP binding is left unchanged.
            soapAddressBindings.DoForEach(binding => binding.Location = _endpointAddress);
        }
    }
}

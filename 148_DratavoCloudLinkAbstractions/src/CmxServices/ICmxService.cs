using Dratavo.CloudLink.Abstractions.LegacyContracts.CmxServices.Requests;
using Dratavo.CloudLink.Abstractions.LegacyContracts.CmxServices.Responses;

namespace Dratavo.CloudLink.Abstractions.CmxServices
{
    /// <summary>
    /// Represents a service relating to the DRATAVO Connect CMX Connector.
    /// </summary>
    public interface ICmxService
    {
        /// <summary>
        /// Adds the cmx server information.
        /// </summary>
        /// <returns>The response holding the token for the CMX server.</returns>
        AddCmxResponse AddCmx(CmxInfo request);

        /// <summary>
        /// Sets the cmx information.
        /// </summary>
        void SetCmxInfoToBroadcast(CmxInfo request);

        /// <summary>
        /// Returns requested CMX data.
        /// </summary>
        CmxResponse GetData(CmxRequest cmxRequest);

        /// <summary>
        /// Gets the floor image.
        /// </summary>
        CmxFloorImageResponse GetFloorImage(CmxRequest cmxRequest);
    }
}

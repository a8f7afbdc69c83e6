using Serilog;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.NetworkInventory;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.Connect.ManagementServer.WebEntities;
using System;
using System.Linq;

namespace Dratavo.Connect.ManagementServer.Services
{
    /// <summary>
    /// Network inventory search helper class containing common methods in use for validation of a PA and IP Range
    /// </summary>
    public class NetworkInventorySearchHelper
    {
        /// <summary>
        /// Validates a Rrotocol Adapter for Network Inventory Search eligibility
        /// </summary>
        /// <param name="context">Database context</param>
        /// <param name="protocolAdaptersService">Protocol Adapter service instance</param>
        /// <param name="protocolAdapterId">PA to validate</param>
        /// <param name="Log">Serilog logger instance</param>
        /// <param name="pa">Output populated protocol adpater</param>
        /// <param name="protocol">Output populates protocol</param>
        /// <param name="throwIfInvalid">Will throw a web exception if the PA is invalid</param>
        /// <returns>True if valid, False if imvalid</returns>
        /// <exception cref="InvalidArgumentException">ProtocolAdapterID is invalid</exception>
        public static bool ValidatePa(ApplicationDbContext context, IProtocolAdaptersService protocolAdaptersService, int protocolAdapterId, ILogger Log, out ProtocolAdapter pa, out ProtocolDefinition protocol, bool throwIfInvalid = false)
        {
            // Both out values are assigned before any early return; protocol stays null whenever
            // the adapter is rejected before the protocol lookup.
            protocol = null;

            // Validate PA on IDs
            pa = protocolAdaptersService.GetProtocolAdapterById(protocolAdapterId);
            if (pa == null)
            {
                Log.Debug("Selected PA: {ProtocolAdapterId} is invalid", protocolAdapterId);

                // All three rejections throw the same error code and parameter name, so a caller
                // cannot tell which check failed except from the debug log.
                if (throwIfInvalid)
                    throw new InvalidArgumentException(ErrorCode.NetworkInventoryInvalidProtocolAdapter, nameof(protocolAdapterId));

                return false;
            }
            // Validate Component type
            if (pa.ComponentType != ComponentType.ProtocolAdapter)
            {
                Log.Debug("Selected PA: {PaName} does not support inventory search", pa.Name);

                if (throwIfInvalid)
                    throw new InvalidArgumentException(ErrorCode.NetworkInventoryInvalidProtocolAdapter, nameof(protocolAdapterId));

                return false;
            }
            // Validate protocol support            
            protocol = protocolAdaptersService.GetProtocolsByProtocolAdapterId(pa.Id).FirstOrDefault();
            // A protocol with a null InternalId is treated the same as no protocol; only the first
            // protocol returned for the adapter is checked.
            if (protocol?.InternalId == null)
            {
                Log.Debug("Selected PA: {PaName} has on protocols", pa.Name);

                if (throwIfInvalid)
                    throw new InvalidArgumentException(ErrorCode.NetworkInventoryInvalidProtocolAdapter, nameof(protocolAdapterId));

                return false;
            }
            return true;
        }

        /// <summary>
        /// Validates the IPAddress Ranges.. Can be delimited with a Comma or Semi Colon
        /// eg.. 1.2.3.4-255: 1.2.4.* 
        /// </summary>
        /// <param name="range">Range to Validate</param>
        /// <param name="hostCount">Calculated Host Count</param> 
        /// <param name="throwIfError">Will throw a web exception if the range is invalid</param>
        /// <returns>True if valid, False if invalid</returns>
        /// <exception cref="InvalidArgumentException">Range is invalid</exception>
        public static bool ValidatePaRange(string range, out int hostCount, bool throwIfError = false)
        {
            hostCount = 0;
            // A null or empty range is accepted as valid and counted as 255 hosts, so no error is
            // ever raised for it.
            if (string.IsNullOrEmpty(range))
            {
                hostCount = 255;
                return true;
            }

            // Empty entries from repeated or trailing delimiters are dropped; a string of only
            // delimiters yields no entries and returns true with a host count of zero.
            var ranges = range.Split(NetworkInventoryConstants.RangeDelimiters, StringSplitOptions.RemoveEmptyEntries);

            var rangeParsingResult = IpAddressUtilities.IpRangeParsingErrorCode.None;
            foreach (var rawRange in ranges)
            {
                var numberOfIps = IpAddressUtilities.CountIpAddressesInRange(rawRange, out rangeParsingResult);

                // The count is added before the parse result is checked, so on failure the out
                // value holds a partial total that includes the failing entry's count.
                hostCount += numberOfIps;

                if (rangeParsingResult != IpAddressUtilities.IpRangeParsingErrorCode.None)
                {
                    if (throwIfError)
                        throw new InvalidArgumentException(ErrorCode.NetworkInventoryInvalidRangeForSearch, nameof(range), $"{rangeParsingResult}");

                    return false;
                }
                else if(hostCount > MSParameterInfo.NetworkInventoryMaxIPsPerPA)
                {
                    if (throwIfError)
                        throw new InvalidArgumentException(ErrorCode.NetworkInventorySearchRangeMaxExceeded, nameof(range), $"{rangeParsingResult}");

                    return false;
                }
            }
            return true;
        }
    }
}

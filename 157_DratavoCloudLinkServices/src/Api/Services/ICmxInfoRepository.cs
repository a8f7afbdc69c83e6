/*
 * Contract for storing CmxInfo objects under a string key and reading them back.
 */
using Dratavo.CloudLink.Abstractions.LegacyContracts.CmxServices.Requests;

namespace Dratavo.CloudLink.Services.Api.Services
{
    public interface ICmxInfoRepository
    {
        string Add(CmxInfo cmxInfo);

        CmxInfo GetByKey(string key);
    }
}

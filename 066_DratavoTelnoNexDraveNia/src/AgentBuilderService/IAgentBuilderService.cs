/*
 * Declares two WCF contracts that share one XML namespace. In the agent builder service, each
 * operation takes one request object and returns a matching response, with ServerError as the
 * typed fault. The file downloading service maps a token and a file id to a path string. Two enums
 * are also defined here: one for the CAB INI type and one for the type of a parameter value.
 */
using System.Runtime.Serialization;
using System.ServiceModel;

namespace Dratavo.TelnoNex.DraveNia.AgentBuilderService
{
    [ServiceContract(Namespace = "http://contracts.example/service/mcactivation/abs")]
    public interface IAgentBuilderService
    {
        [OperationContract]
        [FaultContract(typeof(ServerError))]
        GetManufacturersResponse GetManufacturers(GetManufacturersRequest request);

        [OperationContract]
        [FaultContract(typeof(ServerError))]
        GetModelsResponse GetModels(GetModelsRequest request);

        [OperationContract]
        [FaultContract(typeof(ServerError))]
        GetParametersResponse GetParameters(GetParametersRequest request);

        [OperationContract]
        [FaultContract(typeof(ServerError))]
        BuildAgentResponse BuildAgent(BuildAgentRequest request);

        [OperationContract]
        [FaultContract(typeof(ServerError))]
        GetAgentPropertyResponse GetAgentProperty(GetAgentPropertyRequest request);

        [OperationContract]
        [FaultContract(typeof(ServerError))]
        SignCabResponse SignCab(SignCabRequest request);
    }

    [ServiceContract(Namespace = "http://contracts.example/service/mcactivation/abs")]
    public interface IAgentFileDownloadingService
    {
        [OperationContract]
        [FaultContract(typeof(ServerError))]
        string GetAgentFilePath(string token, string fileId);
    }

    /// <summary>
    /// Defines Type of CAB Configuration file (INI)
    /// </summary>
    [DataContract]
    public enum IniType
    {
        /// <summary>
        /// IniType values are implicit: EmptySetup is 0, McSetup is 1 and Pdb is 2.
        /// </summary>
        [EnumMember] EmptySetup,
        [EnumMember] McSetup,
        [EnumMember] Pdb,
    }

    /// <summary>
    /// Defines Type of parameter value
    /// </summary>
	public enum ParameterDataType
	{
		/// <summary>
		/// Unlike IniType, this enum has no DataContract attribute; TypeUnknown is 0 and so is the
		/// default value.
		/// </summary>
		TypeUnknown,
		TypeInteger,
		TypeString,
		TypeBoolean,
		TypeIp,
		TypeEnumerator
	}
}

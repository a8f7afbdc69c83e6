namespace Dratavo.CertificateManagement.Implementation.Interop.Symantec.VS_WSTEP
{
    using System.Threading.Tasks;
    using System.ServiceModel;

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [ServiceContractAttribute(Namespace="http://docs.oasis-open.org/ws-sx/ws-trust/200512/", ConfigurationName="VS_WSTEP.SecurityTokenRequestService")]
    public interface SecurityTokenRequestService
    {
        
        [OperationContractAttribute(IsOneWay=true, Action="http://docs.oasis-open.org/ws-sx/ws-trust/200512/SecurityTokenRequestService/Req" +
            "uestSecurityToken")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        [ServiceKnownType(typeof(AttributedString))]
        void RequestSecurityToken(RequestSecurityToken request);
        
        [OperationContractAttribute(IsOneWay=true, Action="http://docs.oasis-open.org/ws-sx/ws-trust/200512/SecurityTokenRequestService/Req" +
            "uestSecurityToken")]
        System.Threading.Tasks.Task RequestSecurityTokenAsync(RequestSecurityToken request);
        
        [OperationContractAttribute(IsOneWay=true, Action="http://docs.oasis-open.org/ws-sx/ws-trust/200512/SecurityTokenRequestService/Req" +
            "uestSecurityTokenCollection")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        [ServiceKnownType(typeof(AttributedString))]
        void RequestSecurityTokenCollection(RequestSecurityTokenCollection request);
        
        [OperationContractAttribute(IsOneWay=true, Action="http://docs.oasis-open.org/ws-sx/ws-trust/200512/SecurityTokenRequestService/Req" +
            "uestSecurityTokenCollection")]
        System.Threading.Tasks.Task RequestSecurityTokenCollectionAsync(RequestSecurityTokenCollection request);
    }
}

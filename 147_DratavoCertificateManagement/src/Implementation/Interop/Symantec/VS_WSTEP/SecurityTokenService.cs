namespace Dratavo.CertificateManagement.Implementation.Interop.Symantec.VS_WSTEP
{
    using System.ServiceModel;

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [ServiceContractAttribute(Namespace="http://docs.oasis-open.org/ws-sx/ws-trust/200512/", ConfigurationName="VS_WSTEP.SecurityTokenService")]
    public interface SecurityTokenService
    {
        
        [OperationContractAttribute(Action="http://schemas.verisign.com/pkiservices/2009/07/enrollment/requestSecurityToken", ReplyAction="*")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        [ServiceKnownType(typeof(AttributedString))]
        SecurityTokenResponse RequestSecurityToken(RequestSecurityToken request);
        
        [OperationContractAttribute(Action="http://schemas.verisign.com/pkiservices/2009/07/enrollment/requestSecurityToken", ReplyAction="*")]
        System.Threading.Tasks.Task<SecurityTokenResponse> RequestSecurityTokenAsync(RequestSecurityToken request);
        
        [OperationContractAttribute(Action="http://schemas.verisign.com/pkiservices/2009/07/enrollment/requestSecurityToken2", ReplyAction="*")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        [ServiceKnownType(typeof(AttributedString))]
        SecurityTokenResponse2 RequestSecurityToken2(RequestSecurityToken request);
        
        [OperationContractAttribute(Action="http://schemas.verisign.com/pkiservices/2009/07/enrollment/requestSecurityToken2", ReplyAction="*")]
        System.Threading.Tasks.Task<SecurityTokenResponse2> RequestSecurityToken2Async(RequestSecurityToken request);
    }
}

namespace Dratavo.CertificateManagement.Implementation.Interop.Symantec.VS_WSTEP
{
    using System.Threading.Tasks;
    using System.ServiceModel;

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [ServiceContractAttribute(Namespace="http://docs.oasis-open.org/ws-sx/ws-trust/200512/", ConfigurationName="VS_WSTEP.WSSecurityRequestor")]
    public interface WSSecurityRequestor
    {
        
        [OperationContractAttribute(IsOneWay=true, Action="http://docs.oasis-open.org/ws-sx/ws-trust/200512/WSSecurityRequestor/SecurityT" +
            "okenResponse")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        [ServiceKnownType(typeof(AttributedString))]
        void SecurityTokenResponse(SecurityTokenResponse request);
        
        [OperationContractAttribute(IsOneWay=true, Action="http://docs.oasis-open.org/ws-sx/ws-trust/200512/WSSecurityRequestor/SecurityT" +
            "okenResponse")]
        System.Threading.Tasks.Task SecurityTokenResponseAsync(SecurityTokenResponse request);
        
        [OperationContractAttribute(IsOneWay=true, Action="http://docs.oasis-open.org/ws-sx/ws-trust/200512/WSSecurityRequestor/SecurityT" +
            "okenResponse2")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        [ServiceKnownType(typeof(AttributedString))]
        void SecurityTokenResponse2(SecurityTokenResponse2 request);
        
        [OperationContractAttribute(IsOneWay=true, Action="http://docs.oasis-open.org/ws-sx/ws-trust/200512/WSSecurityRequestor/SecurityT" +
            "okenResponse2")]
        System.Threading.Tasks.Task SecurityTokenResponse2Async(SecurityTokenResponse2 request);
        
        [OperationContractAttribute(Action="http://docs.oasis-open.org/ws-sx/ws-trust/200512/WSSecurityRequestor/ChallengeRequest", ReplyAction="http://docs.oasis-open.org/ws-sx/ws-trust/200512/WSSecurityRequestor/ChallengeResponse")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        [ServiceKnownType(typeof(AttributedString))]
        SecurityTokenResponse Challenge(SecurityTokenResponse request);
        
        [OperationContractAttribute(Action="http://docs.oasis-open.org/ws-sx/ws-trust/200512/WSSecurityRequestor/ChallengeRequest", ReplyAction="http://docs.oasis-open.org/ws-sx/ws-trust/200512/WSSecurityRequestor/ChallengeResponse")]
        System.Threading.Tasks.Task<SecurityTokenResponse> ChallengeAsync(SecurityTokenResponse request);
        
        [OperationContractAttribute(Action="http://docs.oasis-open.org/ws-sx/ws-trust/200512/WSSecurityRequestor/Challenge2Request", ReplyAction="http://docs.oasis-open.org/ws-sx/ws-trust/200512/WSSecurityRequestor/Challenge2Response")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        [ServiceKnownType(typeof(AttributedString))]
        SecurityTokenResponse2 Challenge2(SecurityTokenResponse request);
        
        [OperationContractAttribute(Action="http://docs.oasis-open.org/ws-sx/ws-trust/200512/WSSecurityRequestor/Challenge2Request", ReplyAction="http://docs.oasis-open.org/ws-sx/ws-trust/200512/WSSecurityRequestor/Challenge2Response")]
        System.Threading.Tasks.Task<SecurityTokenResponse2> Challenge2Async(SecurityTokenResponse request);
    }
}

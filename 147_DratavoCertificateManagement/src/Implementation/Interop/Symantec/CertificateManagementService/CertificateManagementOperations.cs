namespace Dratavo.CertificateManagement.Implementation.Interop.Symantec.CertificateManagementService
{
    using System.Threading.Tasks;
    using System.ServiceModel;


    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [ServiceContractAttribute(Namespace="http://schemas.verisign.com/pkiservices/2009/07/management", ConfigurationName="CertificateManagementService.certificateManagementOperations")]
    public interface certificateManagementOperations
    {
        
        [OperationContractAttribute(Action="http://schemas.verisign.com/pkiservices/2009/07/management/updateCertificateStatus", ReplyAction="*")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        updateCertificateStatusResponse updateCertificateStatus(updateCertificateStatusRequest request);
        
        [OperationContractAttribute(Action="http://schemas.verisign.com/pkiservices/2009/07/management/updateCertificateStatus", ReplyAction="*")]
        System.Threading.Tasks.Task<updateCertificateStatusResponse> updateCertificateStatusAsync(updateCertificateStatusRequest request);
        
        [OperationContractAttribute(Action="http://schemas.verisign.com/pkiservices/2009/07/management/bulkUpdateCertificateStatus", ReplyAction="*")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        bulkUpdateCertificateStatusResponse bulkUpdateCertificateStatus(bulkUpdateCertificateStatusRequest request);

        [OperationContractAttribute(Action = "http://schemas.verisign.com/pkiservices/2009/07/management/bulkUpdateCertificateStatus", ReplyAction = "*")]
        System.Threading.Tasks.Task<bulkUpdateCertificateStatusResponse> bulkUpdateCertificateStatusAsync(bulkUpdateCertificateStatusRequest request);
        
        [OperationContractAttribute(Action="http://schemas.verisign.com/pkiservices/2009/07/management/keyRecovery", ReplyAction="*")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        keyRecoveryResponse keyRecovery(keyRecoveryRequest request);
        
        [OperationContractAttribute(Action="http://schemas.verisign.com/pkiservices/2009/07/management/keyRecovery", ReplyAction="*")]
        System.Threading.Tasks.Task<keyRecoveryResponse> keyRecoveryAsync(keyRecoveryRequest request);
        
        [OperationContractAttribute(Action="http://schemas.verisign.com/pkiservices/2009/07/management/searchCertificate", ReplyAction="*")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        searchCertificateResponse searchCertificate(searchCertificateRequest request);
        
        [OperationContractAttribute(Action="http://schemas.verisign.com/pkiservices/2009/07/management/searchCertificate", ReplyAction="*")]
        System.Threading.Tasks.Task<searchCertificateResponse> searchCertificateAsync(searchCertificateRequest request);
    }
}

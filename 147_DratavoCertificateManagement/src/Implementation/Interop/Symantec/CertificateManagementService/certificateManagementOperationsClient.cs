namespace Dratavo.CertificateManagement.Implementation.Interop.Symantec.CertificateManagementService {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class certificateManagementOperationsClient : System.ServiceModel.ClientBase<certificateManagementOperations>, certificateManagementOperations, System.IDisposable {
        
        public certificateManagementOperationsClient() {
        }
        
        public certificateManagementOperationsClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        updateCertificateStatusResponse certificateManagementOperations.updateCertificateStatus(updateCertificateStatusRequest request) {
            return base.Channel.updateCertificateStatus(request);
        }
        
        public UpdateCertificateStatusResponseType updateCertificateStatus(UpdateCertificateStatusRequestType updateCertificateStatusRequest1) {
            updateCertificateStatusRequest inValue = new updateCertificateStatusRequest();
            inValue.updateCertificateStatusRequest1 = updateCertificateStatusRequest1;
            updateCertificateStatusResponse retVal = ((certificateManagementOperations)(this)).updateCertificateStatus(inValue);
            return retVal.updateCertificateStatusResponse1;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<updateCertificateStatusResponse> certificateManagementOperations.updateCertificateStatusAsync(updateCertificateStatusRequest request) {
            return base.Channel.updateCertificateStatusAsync(request);
        }
        
        public System.Threading.Tasks.Task<updateCertificateStatusResponse> updateCertificateStatusAsync(UpdateCertificateStatusRequestType updateCertificateStatusRequest1) {
            updateCertificateStatusRequest inValue = new updateCertificateStatusRequest();
            inValue.updateCertificateStatusRequest1 = updateCertificateStatusRequest1;
            return ((certificateManagementOperations)(this)).updateCertificateStatusAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        bulkUpdateCertificateStatusResponse certificateManagementOperations.bulkUpdateCertificateStatus(bulkUpdateCertificateStatusRequest request) {
            return base.Channel.bulkUpdateCertificateStatus(request);
        }
        
        public BulkUpdateCertificateStatusResponseType bulkUpdateCertificateStatus(BulkUpdateCertificateStatusRequestType bulkUpdateCertificateStatusRequest1) {
            bulkUpdateCertificateStatusRequest inValue = new bulkUpdateCertificateStatusRequest();
            inValue.bulkUpdateCertificateStatusRequest1 = bulkUpdateCertificateStatusRequest1;
            bulkUpdateCertificateStatusResponse retVal = ((certificateManagementOperations)(this)).bulkUpdateCertificateStatus(inValue);
            return retVal.bulkUpdateCertificateStatusResponse1;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<bulkUpdateCertificateStatusResponse> certificateManagementOperations.bulkUpdateCertificateStatusAsync(bulkUpdateCertificateStatusRequest request) {
            return base.Channel.bulkUpdateCertificateStatusAsync(request);
        }
        
        public System.Threading.Tasks.Task<bulkUpdateCertificateStatusResponse> bulkUpdateCertificateStatusAsync(BulkUpdateCertificateStatusRequestType bulkUpdateCertificateStatusRequest1) {
            bulkUpdateCertificateStatusRequest inValue = new bulkUpdateCertificateStatusRequest();
            inValue.bulkUpdateCertificateStatusRequest1 = bulkUpdateCertificateStatusRequest1;
            return ((certificateManagementOperations)(this)).bulkUpdateCertificateStatusAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        keyRecoveryResponse certificateManagementOperations.keyRecovery(keyRecoveryRequest request) {
            return base.Channel.keyRecovery(request);
        }
        
        public RequestKeyRecoveryResponseMessageType keyRecovery(RequestKeyRecoveryMessageType requestKeyRecoveryMessage) {
            keyRecoveryRequest inValue = new keyRecoveryRequest();
            inValue.requestKeyRecoveryMessage = requestKeyRecoveryMessage;
            keyRecoveryResponse retVal = ((certificateManagementOperations)(this)).keyRecovery(inValue);
            return retVal.requestKeyRecoveryResponseMessage;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<keyRecoveryResponse> certificateManagementOperations.keyRecoveryAsync(keyRecoveryRequest request) {
            return base.Channel.keyRecoveryAsync(request);
        }
        
        public System.Threading.Tasks.Task<keyRecoveryResponse> keyRecoveryAsync(RequestKeyRecoveryMessageType requestKeyRecoveryMessage) {
            keyRecoveryRequest inValue = new keyRecoveryRequest();
            inValue.requestKeyRecoveryMessage = requestKeyRecoveryMessage;
            return ((certificateManagementOperations)(this)).keyRecoveryAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        searchCertificateResponse certificateManagementOperations.searchCertificate(searchCertificateRequest request) {
            return base.Channel.searchCertificate(request);
        }
        
        public SearchCertificateResponseType searchCertificate(SearchCertificateRequestType searchCertificateRequest1) {
            searchCertificateRequest inValue = new searchCertificateRequest();
            inValue.searchCertificateRequest1 = searchCertificateRequest1;
            searchCertificateResponse retVal = ((certificateManagementOperations)(this)).searchCertificate(inValue);
            return retVal.searchCertificateResponse1;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<searchCertificateResponse> certificateManagementOperations.searchCertificateAsync(searchCertificateRequest request) {
            return base.Channel.searchCertificateAsync(request);
        }
        
        public System.Threading.Tasks.Task<searchCertificateResponse> searchCertificateAsync(SearchCertificateRequestType searchCertificateRequest1) {
            searchCertificateRequest inValue = new searchCertificateRequest();
            inValue.searchCertificateRequest1 = searchCertificateRequest1;
            return ((certificateManagementOperations)(this)).searchCertificateAsync(inValue);
        }
        
        void System.IDisposable.Dispose() {
            bool disposed = false;
            try {
                if ((base.State != System.ServiceModel.CommunicationState.Faulted)) {
                    base.Close();
                    disposed = true;
                }
            }
            finally {
                if ((disposed != true)) {
                    base.Abort();
                }
            }
        }
    }
}

namespace SmsService {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("dotnet-svcutil", "1.0.0.1")]
    [System.ServiceModel.ServiceContractAttribute()]
    public interface SendSMSSoap {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/SendMessage", ReplyAction="http://tempuri.org/SendMessageResponse")]
        System.Threading.Tasks.Task<SendMessageResponse> SendMessageAsync(SendMessageRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/SendMultimediaMessage", ReplyAction="http://tempuri.org/SendMultimediaMessageResponse")]
        System.Threading.Tasks.Task<SendMultimediaMessageResponse> SendMultimediaMessageAsync(SendMultimediaMessageRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/SendMessageMultiRoute", ReplyAction="http://tempuri.org/SendMessageMultiRouteResponse")]
        System.Threading.Tasks.Task<SendMessageMultiRouteResponse> SendMessageMultiRouteAsync(SendMessageMultiRouteRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/SendMultiMessageWithReference", ReplyAction="http://tempuri.org/SendMultiMessageWithReferenceResponse")]
        System.Threading.Tasks.Task<SendMultiMessageWithReferenceResponse> SendMultiMessageWithReferenceAsync(SendMultiMessageWithReferenceRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/SendMessageWithReference", ReplyAction="http://tempuri.org/SendMessageWithReferenceResponse")]
        System.Threading.Tasks.Task<SendMessageWithReferenceResponse> SendMessageWithReferenceAsync(SendMessageWithReferenceRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/SendUnicodeMessage", ReplyAction="http://tempuri.org/SendUnicodeMessageResponse")]
        System.Threading.Tasks.Task<SendUnicodeMessageResponse> SendUnicodeMessageAsync(SendUnicodeMessageRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/SendUnicodeMessageMulti", ReplyAction="http://tempuri.org/SendUnicodeMessageMultiResponse")]
        System.Threading.Tasks.Task<SendUnicodeMessageMultiResponse> SendUnicodeMessageMultiAsync(SendUnicodeMessageMultiRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/SendMessageWithPriority", ReplyAction="http://tempuri.org/SendMessageWithPriorityResponse")]
        System.Threading.Tasks.Task<SendMessageWithPriorityResponse> SendMessageWithPriorityAsync(SendMessageWithPriorityRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/SendUnicodeMessageExtended", ReplyAction="http://tempuri.org/SendUnicodeMessageExtendedResponse")]
        System.Threading.Tasks.Task<SendUnicodeMessageExtendedResponse> SendUnicodeMessageExtendedAsync(SendUnicodeMessageExtendedRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/SendMessageWithReferenceExtended", ReplyAction="http://tempuri.org/SendMessageWithReferenceExtendedResponse")]
        System.Threading.Tasks.Task<SendMessageWithReferenceExtendedResponse> SendMessageWithReferenceExtendedAsync(SendMessageWithReferenceExtendedRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/SendMessageWithPriorityExtended", ReplyAction="http://tempuri.org/SendMessageWithPriorityExtendedResponse")]
        System.Threading.Tasks.Task<SendMessageWithPriorityExtendedResponse> SendMessageWithPriorityExtendedAsync(SendMessageWithPriorityExtendedRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/SendMessageExtended", ReplyAction="http://tempuri.org/SendMessageExtendedResponse")]
        System.Threading.Tasks.Task<SendMessageExtendedResponse> SendMessageExtendedAsync(SendMessageExtendedRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/SendInternationalMessage", ReplyAction="http://tempuri.org/SendInternationalMessageResponse")]
        System.Threading.Tasks.Task<SendInternationalMessageResponse> SendInternationalMessageAsync(SendInternationalMessageRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/SendMessageViaDedicatedNumber", ReplyAction="http://tempuri.org/SendMessageViaDedicatedNumberResponse")]
        System.Threading.Tasks.Task<SendMessageViaDedicatedNumberResponse> SendMessageViaDedicatedNumberAsync(SendMessageViaDedicatedNumberRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/SendMessageViaDedicatedNumberExtended", ReplyAction="http://tempuri.org/SendMessageViaDedicatedNumberExtendedResponse")]
        System.Threading.Tasks.Task<SendMessageViaDedicatedNumberExtendedResponse> SendMessageViaDedicatedNumberExtendedAsync(SendMessageViaDedicatedNumberExtendedRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/GetSentMessages", ReplyAction="http://tempuri.org/GetSentMessagesResponse")]
        System.Threading.Tasks.Task<GetSentMessagesResponse> GetSentMessagesAsync(GetSentMessagesRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/GetUnsentMessages", ReplyAction="http://tempuri.org/GetUnsentMessagesResponse")]
        System.Threading.Tasks.Task<GetUnsentMessagesResponse> GetUnsentMessagesAsync(GetUnsentMessagesRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/GetSentMessagesAfterID", ReplyAction="http://tempuri.org/GetSentMessagesAfterIDResponse")]
        System.Threading.Tasks.Task<GetSentMessagesAfterIDResponse> GetSentMessagesAfterIDAsync(GetSentMessagesAfterIDRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/GetSentMessagesByReference", ReplyAction="http://tempuri.org/GetSentMessagesByReferenceResponse")]
        System.Threading.Tasks.Task<GetSentMessagesByReferenceResponse> GetSentMessagesByReferenceAsync(GetSentMessagesByReferenceRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/GetSentMessagesByReferenceAfterID", ReplyAction="http://tempuri.org/GetSentMessagesByReferenceAfterIDResponse")]
        System.Threading.Tasks.Task<GetSentMessagesByReferenceAfterIDResponse> GetSentMessagesByReferenceAfterIDAsync(GetSentMessagesByReferenceAfterIDRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/GetSentMessagesAfterIDSimple", ReplyAction="http://tempuri.org/GetSentMessagesAfterIDSimpleResponse")]
        System.Threading.Tasks.Task<GetSentMessagesAfterIDSimpleResponse> GetSentMessagesAfterIDSimpleAsync(GetSentMessagesAfterIDSimpleRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/GetIncomingMessagesByReference", ReplyAction="http://tempuri.org/GetIncomingMessagesByReferenceResponse")]
        System.Threading.Tasks.Task<GetIncomingMessagesByReferenceResponse> GetIncomingMessagesByReferenceAsync(GetIncomingMessagesByReferenceRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/GetRepliesToMessage", ReplyAction="http://tempuri.org/GetRepliesToMessageResponse")]
        System.Threading.Tasks.Task<GetRepliesToMessageResponse> GetRepliesToMessageAsync(GetRepliesToMessageRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/GetIncomingMessages", ReplyAction="http://tempuri.org/GetIncomingMessagesResponse")]
        System.Threading.Tasks.Task<GetIncomingMessagesResponse> GetIncomingMessagesAsync(GetIncomingMessagesRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/GetIncomingMessagesByReferenceAfterID", ReplyAction="http://tempuri.org/GetIncomingMessagesByReferenceAfterIDResponse")]
        System.Threading.Tasks.Task<GetIncomingMessagesByReferenceAfterIDResponse> GetIncomingMessagesByReferenceAfterIDAsync(GetIncomingMessagesByReferenceAfterIDRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/GetIncomingMessagesAfterID", ReplyAction="http://tempuri.org/GetIncomingMessagesAfterIDResponse")]
        System.Threading.Tasks.Task<GetIncomingMessagesAfterIDResponse> GetIncomingMessagesAfterIDAsync(GetIncomingMessagesAfterIDRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/GetIncomingMessagesAfterIDExtended", ReplyAction="http://tempuri.org/GetIncomingMessagesAfterIDExtendedResponse")]
        System.Threading.Tasks.Task<GetIncomingMessagesAfterIDExtendedResponse> GetIncomingMessagesAfterIDExtendedAsync(GetIncomingMessagesAfterIDExtendedRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/SendBulkUnicodeMessage", ReplyAction="http://tempuri.org/SendBulkUnicodeMessageResponse")]
        System.Threading.Tasks.Task<SendBulkUnicodeMessageResponse> SendBulkUnicodeMessageAsync(SendBulkUnicodeMessageRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/SendBulkMessage", ReplyAction="http://tempuri.org/SendBulkMessageResponse")]
        System.Threading.Tasks.Task<SendBulkMessageResponse> SendBulkMessageAsync(SendBulkMessageRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/GetGrextIncomingMessagesAfterID", ReplyAction="http://tempuri.org/GetGrextIncomingMessagesAfterIDResponse")]
        System.Threading.Tasks.Task<GetGrextIncomingMessagesAfterIDResponse> GetGrextIncomingMessagesAfterIDAsync(GetGrextIncomingMessagesAfterIDRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/GetRemainingMessageCount", ReplyAction="http://tempuri.org/GetRemainingMessageCountResponse")]
        System.Threading.Tasks.Task<GetRemainingMessageCountResponse> GetRemainingMessageCountAsync(GetRemainingMessageCountRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/GetCreditsUsedInDateRange", ReplyAction="http://tempuri.org/GetCreditsUsedInDateRangeResponse")]
        System.Threading.Tasks.Task<GetCreditsUsedInDateRangeResponse> GetCreditsUsedInDateRangeAsync(GetCreditsUsedInDateRangeRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/MoveCreditsToClient", ReplyAction="http://tempuri.org/MoveCreditsToClientResponse")]
        System.Threading.Tasks.Task<MoveCreditsToClientResponse> MoveCreditsToClientAsync(MoveCreditsToClientRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/GetOutgoingMessage", ReplyAction="http://tempuri.org/GetOutgoingMessageResponse")]
        System.Threading.Tasks.Task<GetOutgoingMessageResponse> GetOutgoingMessageAsync(GetOutgoingMessageRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/GetIncomingMessage", ReplyAction="http://tempuri.org/GetIncomingMessageResponse")]
        System.Threading.Tasks.Task<GetIncomingMessageResponse> GetIncomingMessageAsync(GetIncomingMessageRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/SendTemplatedBulkMessageWithOptions", ReplyAction="http://tempuri.org/SendTemplatedBulkMessageWithOptionsResponse")]
        System.Threading.Tasks.Task<SendTemplatedBulkMessageWithOptionsResponse> SendTemplatedBulkMessageWithOptionsAsync(SendTemplatedBulkMessageWithOptionsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/SendBulkMessageWithOptions", ReplyAction="http://tempuri.org/SendBulkMessageWithOptionsResponse")]
        System.Threading.Tasks.Task<SendBulkMessageWithOptionsResponse> SendBulkMessageWithOptionsAsync(SendBulkMessageWithOptionsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/SendDistinctBulkMessages", ReplyAction="http://tempuri.org/SendDistinctBulkMessagesResponse")]
        System.Threading.Tasks.Task<SendDistinctBulkMessagesResponse> SendDistinctBulkMessagesAsync(SendDistinctBulkMessagesRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/SendDistinctBulkMessagesViaDedicatedNumber", ReplyAction="http://tempuri.org/SendDistinctBulkMessagesViaDedicatedNumberResponse")]
        System.Threading.Tasks.Task<SendDistinctBulkMessagesViaDedicatedNumberResponse> SendDistinctBulkMessagesViaDedicatedNumberAsync(SendDistinctBulkMessagesViaDedicatedNumberRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/LookupNumber", ReplyAction="http://tempuri.org/LookupNumberResponse")]
        System.Threading.Tasks.Task<LookupNumberResponse> LookupNumberAsync(LookupNumberRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/HLRLookup", ReplyAction="http://tempuri.org/HLRLookupResponse")]
        System.Threading.Tasks.Task<HLRLookupResponse> HLRLookupAsync(HLRLookupRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/LRNLookup", ReplyAction="http://tempuri.org/LRNLookupResponse")]
        System.Threading.Tasks.Task<LRNLookupResponse> LRNLookupAsync(LRNLookupRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/LRNLookupBulk", ReplyAction="http://tempuri.org/LRNLookupBulkResponse")]
        System.Threading.Tasks.Task<LRNLookupBulkResponse> LRNLookupBulkAsync(LRNLookupBulkRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/HLRLookupBulk", ReplyAction="http://tempuri.org/HLRLookupBulkResponse")]
        System.Threading.Tasks.Task<HLRLookupBulkResponse> HLRLookupBulkAsync(HLRLookupBulkRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/LookupNumberThenSend", ReplyAction="http://tempuri.org/LookupNumberThenSendResponse")]
        System.Threading.Tasks.Task<LookupNumberThenSendResponse> LookupNumberThenSendAsync(LookupNumberThenSendRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/GetPendingMessageCount", ReplyAction="http://tempuri.org/GetPendingMessageCountResponse")]
        System.Threading.Tasks.Task<GetPendingMessageCountResponse> GetPendingMessageCountAsync(GetPendingMessageCountRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/TestSendMessageWithReference", ReplyAction="http://tempuri.org/TestSendMessageWithReferenceResponse")]
        System.Threading.Tasks.Task<TestSendMessageWithReferenceResponse> TestSendMessageWithReferenceAsync(TestSendMessageWithReferenceRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/TestSendBulkMessage", ReplyAction="http://tempuri.org/TestSendBulkMessageResponse")]
        System.Threading.Tasks.Task<TestSendBulkMessageResponse> TestSendBulkMessageAsync(TestSendBulkMessageRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/CreateSubAccount", ReplyAction="http://tempuri.org/CreateSubAccountResponse")]
        System.Threading.Tasks.Task<CreateSubAccountResponse> CreateSubAccountAsync(CreateSubAccountRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ChangeForwardUrl", ReplyAction="http://tempuri.org/ChangeForwardUrlResponse")]
        System.Threading.Tasks.Task<ChangeForwardUrlResponse> ChangeForwardUrlAsync(ChangeForwardUrlRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ApplyCreditVoucher", ReplyAction="http://tempuri.org/ApplyCreditVoucherResponse")]
        System.Threading.Tasks.Task<ApplyCreditVoucherResponse> ApplyCreditVoucherAsync(ApplyCreditVoucherRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/GetIncomingMessageReport", ReplyAction="http://tempuri.org/GetIncomingMessageReportResponse")]
        System.Threading.Tasks.Task<GetIncomingMessageReportResponse> GetIncomingMessageReportAsync(GetIncomingMessageReportRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/GetOutgoingMessageReport", ReplyAction="http://tempuri.org/GetOutgoingMessageReportResponse")]
        System.Threading.Tasks.Task<GetOutgoingMessageReportResponse> GetOutgoingMessageReportAsync(GetOutgoingMessageReportRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/GetAvailableNumbers", ReplyAction="http://tempuri.org/GetAvailableNumbersResponse")]
        System.Threading.Tasks.Task<GetAvailableNumbersResponse> GetAvailableNumbersAsync(GetAvailableNumbersRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/AssignAvailableNumber", ReplyAction="http://tempuri.org/AssignAvailableNumberResponse")]
        System.Threading.Tasks.Task<AssignAvailableNumberResponse> AssignAvailableNumberAsync(AssignAvailableNumberRequest request);
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("dotnet-svcutil", "1.0.0.1")]
    public interface SendSMSSoapChannel : SendSMSSoap, System.ServiceModel.IClientChannel {
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("dotnet-svcutil", "1.0.0.1")]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class SendMessageRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public string CellNumber;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=1)]
        public string MessageBody;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=2)]
        public string AccountKey;
        
        public SendMessageRequestBody() {
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("dotnet-svcutil", "1.0.0.1")]
    public partial class SendMessageResponseBody {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="SendMessageResponse", Namespace="http://tempuri.org/", Order=0)]
        public SmsService.SendMessageResponseBodySendMessageResponse SendMessageResponse;
        
        public SendMessageResponseBody() {
        }
        
        public SendMessageResponseBody(SmsService.SendMessageResponseBodySendMessageResponse SendMessageResponse) {
            this.SendMessageResponse = SendMessageResponse;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("dotnet-svcutil", "1.0.0.1")]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class SendMultimediaMessageRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public string CellNumber;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=1)]
        public string ContentURL;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=2)]
        public string AccountKey;
        
        public SendMultimediaMessageRequestBody() {
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("dotnet-svcutil", "1.0.0.1")]
    public partial class SendMultimediaMessageResponseBody {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="SendMultimediaMessageResponse", Namespace="http://tempuri.org/", Order=0)]
        public SmsService.SendMultimediaMessageResponseBodySendMultimediaMessageResponse SendMultimediaMessageResponse;
        
        public SendMultimediaMessageResponseBody() {
        }
        
        public SendMultimediaMessageResponseBody(SmsService.SendMultimediaMessageResponseBodySendMultimediaMessageResponse SendMultimediaMessageResponse) {
            this.SendMultimediaMessageResponse = SendMultimediaMessageResponse;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("dotnet-svcutil", "1.0.0.1")]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class SendMessageMultiRouteRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public string CellNumber;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=1)]
        public string MessageBody;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=2)]
        public string AccountKey;
        
        public SendMessageMultiRouteRequestBody() {
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("dotnet-svcutil", "1.0.0.1")]
    public partial class SendMessageMultiRouteResponseBody {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="SendMessageMultiRouteResponse", Namespace="http://tempuri.org/", Order=0)]
        public SmsService.SendMessageMultiRouteResponseBodySendMessageMultiRouteResponse SendMessageMultiRouteResponse;
        
        public SendMessageMultiRouteResponseBody() {
        }
        
        public SendMessageMultiRouteResponseBody(SmsService.SendMessageMultiRouteResponseBodySendMessageMultiRouteResponse SendMessageMultiRouteResponse) {
            this.SendMessageMultiRouteResponse = SendMessageMultiRouteResponse;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("dotnet-svcutil", "1.0.0.1")]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class SendMultiMessageWithReferenceRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public string CellNumber;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=1)]
        public string MessageBody;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=2)]
        public string AccountKey;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=3)]
        public string Reference;
        
        public SendMultiMessageWithReferenceRequestBody() {
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("dotnet-svcutil", "1.0.0.1")]
    public partial class SendMultiMessageWithReferenceResponseBody {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="SendMultiMessageWithReferenceResponse", Namespace="http://tempuri.org/", Order=0)]
        public SmsService.SendMultiMessageWithReferenceResponseBodySendMultiMessageWithReferenceResponse SendMultiMessageWithReferenceResponse;
        
        public SendMultiMessageWithReferenceResponseBody() {
        }
        
        public SendMultiMessageWithReferenceResponseBody(SmsService.SendMultiMessageWithReferenceResponseBodySendMultiMessageWithReferenceResponse SendMultiMessageWithReferenceResponse) {
            this.SendMultiMessageWithReferenceResponse = SendMultiMessageWithReferenceResponse;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("dotnet-svcutil", "1.0.0.1")]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class SendMessageWithReferenceRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public string CellNumber;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=1)]
        public string MessageBody;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=2)]
        public string AccountKey;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=3)]
        public string Reference;
        
        public SendMessageWithReferenceRequestBody() {
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("dotnet-svcutil", "1.0.0.1")]
    public partial class SendMessageWithReferenceResponseBody {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="SendMessageWithReferenceResponse", Namespace="http://tempuri.org/", Order=0)]
        public SmsService.SendMessageWithReferenceResponseBodySendMessageWithReferenceResponse SendMessageWithReferenceResponse;
        
        public SendMessageWithReferenceResponseBody() {
        }
        
        public SendMessageWithReferenceResponseBody(SmsService.SendMessageWithReferenceResponseBodySendMessageWithReferenceResponse SendMessageWithReferenceResponse) {
            this.SendMessageWithReferenceResponse = SendMessageWithReferenceResponse;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("dotnet-svcutil", "1.0.0.1")]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class SendUnicodeMessageRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public string CellNumber;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=1)]
        public string MessageBody;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=2)]
        public string AccountKey;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=3)]
        public string Reference;
        
        public SendUnicodeMessageRequestBody() {
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("dotnet-svcutil", "1.0.0.1")]
    public partial class SendUnicodeMessageResponseBody {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="SendUnicodeMessageResponse", Namespace="http://tempuri.org/", Order=0)]
        public SmsService.SendUnicodeMessageResponseBodySendUnicodeMessageResponse SendUnicodeMessageResponse;
        
        public SendUnicodeMessageResponseBody() {
        }
        
        public SendUnicodeMessageResponseBody(SmsService.SendUnicodeMessageResponseBodySendUnicodeMessageResponse SendUnicodeMessageResponse) {
            this.SendUnicodeMessageResponse = SendUnicodeMessageResponse;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("dotnet-svcutil", "1.0.0.1")]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class SendUnicodeMessageMultiRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public string CellNumber;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=1)]
        public string MessageBody;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=2)]
        public string AccountKey;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=3)]
        public string Reference;
        
        public SendUnicodeMessageMultiRequestBody() {
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("dotnet-svcutil", "1.0.0.1")]
    public partial class SendUnicodeMessageMultiResponseBody {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="SendUnicodeMessageMultiResponse", Namespace="http://tempuri.org/", Order=0)]
        public SmsService.SendUnicodeMessageMultiResponseBodySendUnicodeMessageMultiResponse SendUnicodeMessageMultiResponse;
        
        public SendUnicodeMessageMultiResponseBody() {
        }
        
        public SendUnicodeMessageMultiResponseBody(SmsService.SendUnicodeMessageMultiResponseBodySendUnicodeMessageMultiResponse SendUnicodeMessageMultiResponse) {
            this.SendUnicodeMessageMultiResponse = SendUnicodeMessageMultiResponse;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("dotnet-svcutil", "1.0.0.1")]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class SendMessageWithPriorityRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public string CellNumber;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=1)]
        public string MessageBody;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=2)]
        public string AccountKey;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=3)]
        public string Reference;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=4)]
        public int Priority;
        
        public SendMessageWithPriorityRequestBody() {
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("dotnet-svcutil", "1.0.0.1")]
    public partial class SendMessageWithPriorityResponseBody {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="SendMessageWithPriorityResponse", Namespace="http://tempuri.org/", Order=0)]
        public SmsService.SendMessageWithPriorityResponseBodySendMessageWithPriorityResponse SendMessageWithPriorityResponse;
        
        public SendMessageWithPriorityResponseBody() {
        }
        
        public SendMessageWithPriorityResponseBody(SmsService.SendMessageWithPriorityResponseBodySendMessageWithPriorityResponse SendMessageWithPriorityResponse) {
            this.SendMessageWithPriorityResponse = SendMessageWithPriorityResponse;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("dotnet-svcutil", "1.0.0.1")]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class SendUnicodeMessageExtendedRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public string CellNumber;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=1)]
        public string MessageBody;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=2)]
        public string AccountKey;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=3)]
        public string Reference;
        
        public SendUnicodeMessageExtendedRequestBody() {
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("dotnet-svcutil", "1.0.0.1")]
    public partial class SendUnicodeMessageExtendedResponseBody {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="SendUnicodeMessageExtendedResponse", Namespace="http://tempuri.org/", Order=0)]
        public SmsService.SendUnicodeMessageExtendedResponseBodySendUnicodeMessageExtendedResponse SendUnicodeMessageExtendedResponse;
        
        public SendUnicodeMessageExtendedResponseBody() {
        }
        
        public SendUnicodeMessageExtendedResponseBody(SmsService.SendUnicodeMessageExtendedResponseBodySendUnicodeMessageExtendedResponse SendUnicodeMessageExtendedResponse) {
            this.SendUnicodeMessageExtendedResponse = SendUnicodeMessageExtendedResponse;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("dotnet-svcutil", "1.0.0.1")]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class SendMessageWithReferenceExtendedRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public string CellNumber;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=1)]
        public string MessageBody;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=2)]
        public string AccountKey;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=3)]
        public string Reference;
        
        public SendMessageWithReferenceExtendedRequestBody() {
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("dotnet-svcutil", "1.0.0.1")]
    public partial class SendMessageWithReferenceExtendedResponseBody {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="SendMessageWithReferenceExtendedResponse", Namespace="http://tempuri.org/", Order=0)]
        public SmsService.SendMessageWithReferenceExtendedResponseBodySendMessageWithReferenceExtendedResponse SendMessageWithReferenceExtendedResponse;
        
        public SendMessageWithReferenceExtendedResponseBody() {
        }
        
        public SendMessageWithReferenceExtendedResponseBody(SmsService.SendMessageWithReferenceExtendedResponseBodySendMessageWithReferenceExtendedResponse SendMessageWithReferenceExtendedResponse) {
            this.SendMessageWithReferenceExtendedResponse = SendMessageWithReferenceExtendedResponse;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("dotnet-svcutil", "1.0.0.1")]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class SendMessageWithPriorityExtendedRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public string CellNumber;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=1)]
        public string MessageBody;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=2)]
        public string AccountKey;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=3)]
        public string Reference;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=4)]
        public int Priority;
        
        public SendMessageWithPriorityExtendedRequestBody() {
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("dotnet-svcutil", "1.0.0.1")]
    public partial class SendMessageWithPriorityExtendedResponseBody {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="SendMessageWithPriorityExtendedResponse", Namespace="http://tempuri.org/", Order=0)]
        public SmsService.SendMessageWithPriorityExtendedResponseBodySendMessageWithPriorityExtendedResponse SendMessageWithPriorityExtendedResponse;
        
        public SendMessageWithPriorityExtendedResponseBody() {
        }
        
        public SendMessageWithPriorityExtendedResponseBody(SmsService.SendMessageWithPriorityExtendedResponseBodySendMessageWithPriorityExtendedResponse SendMessageWithPriorityExtendedResponse) {
            this.SendMessageWithPriorityExtendedResponse = SendMessageWithPriorityExtendedResponse;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("dotnet-svcutil", "1.0.0.1")]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class SendMessageExtendedRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public string CellNumber;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=1)]
        public string MessageBody;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=2)]
        public string AccountKey;
        
        public SendMessageExtendedRequestBody() {
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("dotnet-svcutil", "1.0.0.1")]
    public partial class SendMessageExtendedResponseBody {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="SendMessageExtendedResponse", Namespace="http://tempuri.org/", Order=0)]
        public SmsService.SendMessageExtendedResponseBodySendMessageExtendedResponse SendMessageExtendedResponse;
        
        public SendMessageExtendedResponseBody() {
        }
        
        public SendMessageExtendedResponseBody(SmsService.SendMessageExtendedResponseBodySendMessageExtendedResponse SendMessageExtendedResponse) {
            this.SendMessageExtendedResponse = SendMessageExtendedResponse;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("dotnet-svcutil", "1.0.0.1")]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class SendInternationalMessageRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public string CellNumber;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=1)]
        public string MessageBody;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=2)]
        public string AccountKey;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=3)]
        public string Reference;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=4)]
        public string SenderID;
        
        public SendInternationalMessageRequestBody() {
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("dotnet-svcutil", "1.0.0.1")]
    public partial class SendInternationalMessageResponseBody {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="SendInternationalMessageResponse", Namespace="http://tempuri.org/", Order=0)]
        public SmsService.SendInternationalMessageResponseBodySendInternationalMessageResponse SendInternationalMessageResponse;
        
        public SendInternationalMessageResponseBody() {
        }
        
        public SendInternationalMessageResponseBody(SmsService.SendInternationalMessageResponseBodySendInternationalMessageResponse SendInternationalMessageResponse) {
            this.SendInternationalMessageResponse = SendInternationalMessageResponse;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("dotnet-svcutil", "1.0.0.1")]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class SendMessageViaDedicatedNumberRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public string CellNumber;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=1)]
        public string MessageBody;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=2)]
        public string AccountKey;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=3)]
        public string Reference;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=4)]
        public string SenderNumber;
        
        public SendMessageViaDedicatedNumberRequestBody() {
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("dotnet-svcutil", "1.0.0.1")]
    public partial class SendMessageViaDedicatedNumberResponseBody {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="SendMessageViaDedicatedNumberResponse", Namespace="http://tempuri.org/", Order=0)]
        public SmsService.SendMessageViaDedicatedNumberResponseBodySendMessageViaDedicatedNumberResponse SendMessageViaDedicatedNumberResponse;
        
        public SendMessageViaDedicatedNumberResponseBody() {
        }
        
        public SendMessageViaDedicatedNumberResponseBody(SmsService.SendMessageViaDedicatedNumberResponseBodySendMessageViaDedicatedNumberResponse SendMessageViaDedicatedNumberResponse) {
            this.SendMessageViaDedicatedNumberResponse = SendMessageViaDedicatedNumberResponse;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("dotnet-svcutil", "1.0.0.1")]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class SendMessageViaDedicatedNumberExtendedRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public string CellNumber;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=1)]
        public string MessageBody;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=2)]
        public string AccountKey;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=3)]
        public string Reference;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=4)]
        public string SenderNumber;
        
        public SendMessageViaDedicatedNumberExtendedRequestBody() {
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("dotnet-svcutil", "1.0.0.1")]
    public partial class SendMessageViaDedicatedNumberExtendedResponseBody {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="SendMessageViaDedicatedNumberExtendedResponse", Namespace="http://tempuri.org/", Order=0)]
        public SmsService.SendMessageViaDedicatedNumberExtendedResponseBodySendMessageViaDedicatedNumberExtendedResponse SendMessageViaDedicatedNumberExtendedResponse;
        
        public SendMessageViaDedicatedNumberExtendedResponseBody() {
        }
        
        public SendMessageViaDedicatedNumberExtendedResponseBody(SmsService.SendMessageViaDedicatedNumberExtendedResponseBodySendMessageViaDedicatedNumberExtendedResponse SendMessageViaDedicatedNumberExtendedResponse) {
            this.SendMessageViaDedicatedNumberExtendedResponse = SendMessageViaDedicatedNumberExtendedResponse;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("dotnet-svcutil", "1.0.0.1")]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class GetSentMessagesRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public string AccountKey;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=1)]
        public int MessageCount;
        
        public GetSentMessagesRequestBody() {
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("dotnet-svcutil", "1.0.0.1")]
    public partial class GetSentMessagesResponseBody {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="GetSentMessagesResponse", Namespace="http://tempuri.org/", Order=0)]
        public SmsService.GetSentMessagesResponseBodyGetSentMessagesResponse GetSentMessagesResponse;
        
        public GetSentMessagesResponseBody() {
        }
        
        public GetSentMessagesResponseBody(SmsService.GetSentMessagesResponseBodyGetSentMessagesResponse GetSentMessagesResponse) {
            this.GetSentMessagesResponse = GetSentMessagesResponse;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("dotnet-svcutil", "1.0.0.1")]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class GetUnsentMessagesRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public string AccountKey;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=1)]
        public System.DateTime DateFrom;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=2)]
        public System.DateTime DateTo;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=3)]
        public int MessageStatus;
        
        public GetUnsentMessagesRequestBody() {
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("dotnet-svcutil", "1.0.0.1")]
    public partial class GetUnsentMessagesResponseBody {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="GetUnsentMessagesResponse", Namespace="http://tempuri.org/", Order=0)]
        public SmsService.GetUnsentMessagesResponseBodyGetUnsentMessagesResponse GetUnsentMessagesResponse;
        
        public GetUnsentMessagesResponseBody() {
        }
        
        public GetUnsentMessagesResponseBody(SmsService.GetUnsentMessagesResponseBodyGetUnsentMessagesResponse GetUnsentMessagesResponse) {
            this.GetUnsentMessagesResponse = GetUnsentMessagesResponse;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("dotnet-svcutil", "1.0.0.1")]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class GetSentMessagesAfterIDRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public string AccountKey;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=1)]
        public int MessageNumber;
        
        public GetSentMessagesAfterIDRequestBody() {
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("dotnet-svcutil", "1.0.0.1")]
    public partial class GetSentMessagesAfterIDResponseBody {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="GetSentMessagesAfterIDResponse", Namespace="http://tempuri.org/", Order=0)]
        public SmsService.GetSentMessagesAfterIDResponseBodyGetSentMessagesAfterIDResponse GetSentMessagesAfterIDResponse;
        
        public GetSentMessagesAfterIDResponseBody() {
        }
        
        public GetSentMessagesAfterIDResponseBody(SmsService.GetSentMessagesAfterIDResponseBodyGetSentMessagesAfterIDResponse GetSentMessagesAfterIDResponse) {
            this.GetSentMessagesAfterIDResponse = GetSentMessagesAfterIDResponse;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("dotnet-svcutil", "1.0.0.1")]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class GetSentMessagesByReferenceRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public string AccountKey;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=1)]
        public string Reference;
        
        public GetSentMessagesByReferenceRequestBody() {
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("dotnet-svcutil", "1.0.0.1")]
    public partial class GetSentMessagesByReferenceResponseBody {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="GetSentMessagesByReferenceResponse", Namespace="http://tempuri.org/", Order=0)]
        public SmsService.GetSentMessagesByReferenceResponseBodyGetSentMessagesByReferenceResponse GetSentMessagesByReferenceResponse;
        
        public GetSentMessagesByReferenceResponseBody() {
        }
        
        public GetSentMessagesByReferenceResponseBody(SmsService.GetSentMessagesByReferenceResponseBodyGetSentMessagesByReferenceResponse GetSentMessagesByReferenceResponse) {
            this.GetSentMessagesByReferenceResponse = GetSentMessagesByReferenceResponse;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("dotnet-svcutil", "1.0.0.1")]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class GetSentMessagesByReferenceAfterIDRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public string AccountKey;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=1)]
        public string Reference;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=2)]
        public int MessageNumber;
        
        public GetSentMessagesByReferenceAfterIDRequestBody() {
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("dotnet-svcutil", "1.0.0.1")]
    public partial class GetSentMessagesByReferenceAfterIDResponseBody {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="GetSentMessagesByReferenceAfterIDResponse", Namespace="http://tempuri.org/", Order=0)]
        public SmsService.GetSentMessagesByReferenceAfterIDResponseBodyGetSentMessagesByReferenceAfterIDResponse GetSentMessagesByReferenceAfterIDResponse;
        
        public GetSentMessagesByReferenceAfterIDResponseBody() {
        }
        
        public GetSentMessagesByReferenceAfterIDResponseBody(SmsService.GetSentMessagesByReferenceAfterIDResponseBodyGetSentMessagesByReferenceAfterIDResponse GetSentMessagesByReferenceAfterIDResponse) {
            this.GetSentMessagesByReferenceAfterIDResponse = GetSentMessagesByReferenceAfterIDResponse;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("dotnet-svcutil", "1.0.0.1")]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class GetSentMessagesAfterIDSimpleRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public string AccountKey;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=1)]
        public int MessageNumber;
        
        public GetSentMessagesAfterIDSimpleRequestBody() {
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("dotnet-svcutil", "1.0.0.1")]
    public partial class GetSentMessagesAfterIDSimpleResponseBody {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="GetSentMessagesAfterIDSimpleResponse", Namespace="http://tempuri.org/", Order=0)]
        public SmsService.GetSentMessagesAfterIDSimpleResponseBodyGetSentMessagesAfterIDSimpleResponse GetSentMessagesAfterIDSimpleResponse;
        
        public GetSentMessagesAfterIDSimpleResponseBody() {
        }
        
        public GetSentMessagesAfterIDSimpleResponseBody(SmsService.GetSentMessagesAfterIDSimpleResponseBodyGetSentMessagesAfterIDSimpleResponse GetSentMessagesAfterIDSimpleResponse) {
            this.GetSentMessagesAfterIDSimpleResponse = GetSentMessagesAfterIDSimpleResponse;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("dotnet-svcutil", "1.0.0.1")]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class GetIncomingMessagesByReferenceRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public string AccountKey;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=1)]
        public int MessageCount;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=2)]
        public string Reference;
        
        public GetIncomingMessagesByReferenceRequestBody() {
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("dotnet-svcutil", "1.0.0.1")]
    public partial class GetIncomingMessagesByReferenceResponseBody {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="GetIncomingMessagesByReferenceResponse", Namespace="http://tempuri.org/", Order=0)]
        public SmsService.GetIncomingMessagesByReferenceResponseBodyGetIncomingMessagesByReferenceResponse GetIncomingMessagesByReferenceResponse;
        
        public GetIncomingMessagesByReferenceResponseBody() {
        }
        
        public GetIncomingMessagesByReferenceResponseBody(SmsService.GetIncomingMessagesByReferenceResponseBodyGetIncomingMessagesByReferenceResponse GetIncomingMessagesByReferenceResponse) {
            this.GetIncomingMessagesByReferenceResponse = GetIncomingMessagesByReferenceResponse;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("dotnet-svcutil", "1.0.0.1")]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class GetRepliesToMessageRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public string AccountKey;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=1)]
        public int MessageID;
        
        public GetRepliesToMessageRequestBody() {
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("dotnet-svcutil", "1.0.0.1")]
    public partial class GetRepliesToMessageResponseBody {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="GetRepliesToMessageResponse", Namespace="http://tempuri.org/", Order=0)]
        public SmsService.GetRepliesToMessageResponseBodyGetRepliesToMessageResponse GetRepliesToMessageResponse;
        
        public GetRepliesToMessageResponseBody() {
        }
        
        public GetRepliesToMessageResponseBody(SmsService.GetRepliesToMessageResponseBodyGetRepliesToMessageResponse GetRepliesToMessageResponse) {
            this.GetRepliesToMessageResponse = GetRepliesToMessageResponse;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("dotnet-svcutil", "1.0.0.1")]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class GetIncomingMessagesRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public string AccountKey;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=1)]
        public int MessageCount;
        
        public GetIncomingMessagesRequestBody() {
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("dotnet-svcutil", "1.0.0.1")]
    public partial class GetIncomingMessagesResponseBody {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="GetIncomingMessagesResponse", Namespace="http://tempuri.org/", Order=0)]
        public SmsService.GetIncomingMessagesResponseBodyGetIncomingMessagesResponse GetIncomingMessagesResponse;
        
        public GetIncomingMessagesResponseBody() {
        }
        
        public GetIncomingMessagesResponseBody(SmsService.GetIncomingMessagesResponseBodyGetIncomingMessagesResponse GetIncomingMessagesResponse) {
            this.GetIncomingMessagesResponse = GetIncomingMessagesResponse;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("dotnet-svcutil", "1.0.0.1")]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class GetIncomingMessagesByReferenceAfterIDRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public string AccountKey;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=1)]
        public int MessageNumber;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=2)]
        public string Reference;
        
        public GetIncomingMessagesByReferenceAfterIDRequestBody() {
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("dotnet-svcutil", "1.0.0.1")]
    public partial class GetIncomingMessagesByReferenceAfterIDResponseBody {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="GetIncomingMessagesByReferenceAfterIDResponse", Namespace="http://tempuri.org/", Order=0)]
        public SmsService.GetIncomingMessagesByReferenceAfterIDResponseBodyGetIncomingMessagesByReferenceAfterIDResponse GetIncomingMessagesByReferenceAfterIDResponse;
        
        public GetIncomingMessagesByReferenceAfterIDResponseBody() {
        }
        
        public GetIncomingMessagesByReferenceAfterIDResponseBody(SmsService.GetIncomingMessagesByReferenceAfterIDResponseBodyGetIncomingMessagesByReferenceAfterIDResponse GetIncomingMessagesByReferenceAfterIDResponse) {
            this.GetIncomingMessagesByReferenceAfterIDResponse = GetIncomingMessagesByReferenceAfterIDResponse;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("dotnet-svcutil", "1.0.0.1")]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class GetIncomingMessagesAfterIDRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public string AccountKey;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=1)]
        public int MessageNumber;
        
        public GetIncomingMessagesAfterIDRequestBody() {
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("dotnet-svcutil", "1.0.0.1")]
    public partial class GetIncomingMessagesAfterIDResponseBody {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="GetIncomingMessagesAfterIDResponse", Namespace="http://tempuri.org/", Order=0)]
        public SmsService.GetIncomingMessagesAfterIDResponseBodyGetIncomingMessagesAfterIDResponse GetIncomingMessagesAfterIDResponse;
        
        public GetIncomingMessagesAfterIDResponseBody() {
        }
        
        public GetIncomingMessagesAfterIDResponseBody(SmsService.GetIncomingMessagesAfterIDResponseBodyGetIncomingMessagesAfterIDResponse GetIncomingMessagesAfterIDResponse) {
            this.GetIncomingMessagesAfterIDResponse = GetIncomingMessagesAfterIDResponse;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("dotnet-svcutil", "1.0.0.1")]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class GetIncomingMessagesAfterIDExtendedRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public string AccountKey;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=1)]
        public int MessageNumber;
        
        public GetIncomingMessagesAfterIDExtendedRequestBody() {
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("dotnet-svcutil", "1.0.0.1")]
    public partial class GetIncomingMessagesAfterIDExtendedResponseBody {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="GetIncomingMessagesAfterIDExtendedResponse", Namespace="http://tempuri.org/", Order=0)]
        public SmsService.GetIncomingMessagesAfterIDExtendedResponseBodyGetIncomingMessagesAfterIDExtendedResponse GetIncomingMessagesAfterIDExtendedResponse;
        
        public GetIncomingMessagesAfterIDExtendedResponseBody() {
        }
        
        public GetIncomingMessagesAfterIDExtendedResponseBody(SmsService.GetIncomingMessagesAfterIDExtendedResponseBodyGetIncomingMessagesAfterIDExtendedResponse GetIncomingMessagesAfterIDExtendedResponse) {
            this.GetIncomingMessagesAfterIDExtendedResponse = GetIncomingMessagesAfterIDExtendedResponse;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("dotnet-svcutil", "1.0.0.1")]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class SendBulkUnicodeMessageRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public string AccountKey;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=1)]
        public string MessageBody;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=2)]
        public string Reference;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=3)]
        public SmsService.ArrayOfString CellNumbers;
        
        public SendBulkUnicodeMessageRequestBody() {
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("dotnet-svcutil", "1.0.0.1")]
    public partial class SendBulkUnicodeMessageResponseBody {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="SendBulkUnicodeMessageResponse", Namespace="http://tempuri.org/", Order=0)]
        public SmsService.SendBulkUnicodeMessageResponseBodySendBulkUnicodeMessageResponse SendBulkUnicodeMessageResponse;
        
        public SendBulkUnicodeMessageResponseBody() {
        }
        
        public SendBulkUnicodeMessageResponseBody(SmsService.SendBulkUnicodeMessageResponseBodySendBulkUnicodeMessageResponse SendBulkUnicodeMessageResponse) {
            this.SendBulkUnicodeMessageResponse = SendBulkUnicodeMessageResponse;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("dotnet-svcutil", "1.0.0.1")]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class SendBulkMessageRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public string AccountKey;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=1)]
        public string MessageBody;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=2)]
        public string Reference;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=3)]
        public SmsService.ArrayOfString CellNumbers;
        
        public SendBulkMessageRequestBody() {
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("dotnet-svcutil", "1.0.0.1")]
    public partial class SendBulkMessageResponseBody {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="SendBulkMessageResponse", Namespace="http://tempuri.org/", Order=0)]
        public SmsService.SendBulkMessageResponseBodySendBulkMessageResponse SendBulkMessageResponse;
        
        public SendBulkMessageResponseBody() {
        }
        
        public SendBulkMessageResponseBody(SmsService.SendBulkMessageResponseBodySendBulkMessageResponse SendBulkMessageResponse) {
            this.SendBulkMessageResponse = SendBulkMessageResponse;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("dotnet-svcutil", "1.0.0.1")]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class GetGrextIncomingMessagesAfterIDRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public string AccountKey;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=1)]
        public int MessageNumber;
        
        public GetGrextIncomingMessagesAfterIDRequestBody() {
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("dotnet-svcutil", "1.0.0.1")]
    public partial class GetGrextIncomingMessagesAfterIDResponseBody {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="GetGrextIncomingMessagesAfterIDResponse", Namespace="http://tempuri.org/", Order=0)]
        public SmsService.GetGrextIncomingMessagesAfterIDResponseBodyGetGrextIncomingMessagesAfterIDResponse GetGrextIncomingMessagesAfterIDResponse;
        
        public GetGrextIncomingMessagesAfterIDResponseBody() {
        }
        
        public GetGrextIncomingMessagesAfterIDResponseBody(SmsService.GetGrextIncomingMessagesAfterIDResponseBodyGetGrextIncomingMessagesAfterIDResponse GetGrextIncomingMessagesAfterIDResponse) {
            this.GetGrextIncomingMessagesAfterIDResponse = GetGrextIncomingMessagesAfterIDResponse;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("dotnet-svcutil", "1.0.0.1")]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class GetRemainingMessageCountRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public string AccountKey;
        
        public GetRemainingMessageCountRequestBody() {
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("dotnet-svcutil", "1.0.0.1")]
    public partial class GetRemainingMessageCountResponseBody {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="GetRemainingMessageCountResponse", Namespace="http://tempuri.org/", Order=0)]
        public SmsService.GetRemainingMessageCountResponseBodyGetRemainingMessageCountResponse GetRemainingMessageCountResponse;
        
        public GetRemainingMessageCountResponseBody() {
        }
        
        public GetRemainingMessageCountResponseBody(SmsService.GetRemainingMessageCountResponseBodyGetRemainingMessageCountResponse GetRemainingMessageCountResponse) {
            this.GetRemainingMessageCountResponse = GetRemainingMessageCountResponse;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("dotnet-svcutil", "1.0.0.1")]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class GetCreditsUsedInDateRangeRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public string AccountKey;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=1)]
        public System.DateTime DateFrom;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=2)]
        public System.DateTime DateTo;
        
        public GetCreditsUsedInDateRangeRequestBody() {
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("dotnet-svcutil", "1.0.0.1")]
    public partial class GetCreditsUsedInDateRangeResponseBody {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="GetCreditsUsedInDateRangeResponse", Namespace="http://tempuri.org/", Order=0)]
        public SmsService.GetCreditsUsedInDateRangeResponseBodyGetCreditsUsedInDateRangeResponse GetCreditsUsedInDateRangeResponse;
        
        public GetCreditsUsedInDateRangeResponseBody() {
        }
        
        public GetCreditsUsedInDateRangeResponseBody(SmsService.GetCreditsUsedInDateRangeResponseBodyGetCreditsUsedInDateRangeResponse GetCreditsUsedInDateRangeResponse) {
            this.GetCreditsUsedInDateRangeResponse = GetCreditsUsedInDateRangeResponse;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("dotnet-svcutil", "1.0.0.1")]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class MoveCreditsToClientRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public string MasterAccountKey;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=1)]
        public string ClientAccountKey;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=2)]
        public int NumberOfCredits;
        
        public MoveCreditsToClientRequestBody() {
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("dotnet-svcutil", "1.0.0.1")]
    public partial class MoveCreditsToClientResponseBody {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="MoveCreditsToClientResponse", Namespace="http://tempuri.org/", Order=0)]
        public SmsService.MoveCreditsToClientResponseBodyMoveCreditsToClientResponse MoveCreditsToClientResponse;
        
        public MoveCreditsToClientResponseBody() {
        }
        
        public MoveCreditsToClientResponseBody(SmsService.MoveCreditsToClientResponseBodyMoveCreditsToClientResponse MoveCreditsToClientResponse) {
            this.MoveCreditsToClientResponse = MoveCreditsToClientResponse;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("dotnet-svcutil", "1.0.0.1")]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class GetOutgoingMessageRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public int messageID;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=1)]
        public string accountKey;
        
        public GetOutgoingMessageRequestBody() {
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("dotnet-svcutil", "1.0.0.1")]
    public partial class GetOutgoingMessageResponseBody {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="GetOutgoingMessageResponse", Namespace="http://tempuri.org/", Order=0)]
        public SmsService.GetOutgoingMessageResponseBodyGetOutgoingMessageResponse GetOutgoingMessageResponse;
        
        public GetOutgoingMessageResponseBody() {
        }
        
        public GetOutgoingMessageResponseBody(SmsService.GetOutgoingMessageResponseBodyGetOutgoingMessageResponse GetOutgoingMessageResponse) {
            this.GetOutgoingMessageResponse = GetOutgoingMessageResponse;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("dotnet-svcutil", "1.0.0.1")]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class GetIncomingMessageRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public int messageID;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=1)]
        public string accountKey;
        
        public GetIncomingMessageRequestBody() {
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("dotnet-svcutil", "1.0.0.1")]
    public partial class GetIncomingMessageResponseBody {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="GetIncomingMessageResponse", Namespace="http://tempuri.org/", Order=0)]
        public SmsService.GetIncomingMessageResponseBodyGetIncomingMessageResponse GetIncomingMessageResponse;
        
        public GetIncomingMessageResponseBody() {
        }
        
        public GetIncomingMessageResponseBody(SmsService.GetIncomingMessageResponseBodyGetIncomingMessageResponse GetIncomingMessageResponse) {
            this.GetIncomingMessageResponse = GetIncomingMessageResponse;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("dotnet-svcutil", "1.0.0.1")]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class SendTemplatedBulkMessageWithOptionsRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public string AccountKey;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=1)]
        public string TemplateBody;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=2)]
        public string Reference;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=3)]
        public SmsService.ArrayOfString CellNumbers;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=4)]
        public SmsService.ArrayOfString[] Args;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=5)]
        public SmsService.ArrayOfString Options;
        
        public SendTemplatedBulkMessageWithOptionsRequestBody() {
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("dotnet-svcutil", "1.0.0.1")]
    public partial class SendTemplatedBulkMessageWithOptionsResponseBody {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="SendTemplatedBulkMessageWithOptionsResponse", Namespace="http://tempuri.org/", Order=0)]
        public SmsService.SendTemplatedBulkMessageWithOptionsResponseBodySendTemplatedBulkMessageWithOptionsResponse SendTemplatedBulkMessageWithOptionsResponse;
        
        public SendTemplatedBulkMessageWithOptionsResponseBody() {
        }
        
        public SendTemplatedBulkMessageWithOptionsResponseBody(SmsService.SendTemplatedBulkMessageWithOptionsResponseBodySendTemplatedBulkMessageWithOptionsResponse SendTemplatedBulkMessageWithOptionsResponse) {
            this.SendTemplatedBulkMessageWithOptionsResponse = SendTemplatedBulkMessageWithOptionsResponse;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("dotnet-svcutil", "1.0.0.1")]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class SendBulkMessageWithOptionsRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public string AccountKey;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=1)]
        public string MessageBody;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=2)]
        public string Reference;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=3)]
        public SmsService.ArrayOfString CellNumbers;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=4)]
        public SmsService.ArrayOfString Options;
        
        public SendBulkMessageWithOptionsRequestBody() {
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("dotnet-svcutil", "1.0.0.1")]
    public partial class SendBulkMessageWithOptionsResponseBody {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="SendBulkMessageWithOptionsResponse", Namespace="http://tempuri.org/", Order=0)]
        public SmsService.SendBulkMessageWithOptionsResponseBodySendBulkMessageWithOptionsResponse SendBulkMessageWithOptionsResponse;
        
        public SendBulkMessageWithOptionsResponseBody() {
        }
        
        public SendBulkMessageWithOptionsResponseBody(SmsService.SendBulkMessageWithOptionsResponseBodySendBulkMessageWithOptionsResponse SendBulkMessageWithOptionsResponse) {
            this.SendBulkMessageWithOptionsResponse = SendBulkMessageWithOptionsResponse;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("dotnet-svcutil", "1.0.0.1")]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class SendDistinctBulkMessagesRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public string AccountKey;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=1)]
        public string Reference;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=2)]
        public SmsService.ArrayOfString CellNumbers;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=3)]
        public SmsService.ArrayOfString MessageBodies;
        
        public SendDistinctBulkMessagesRequestBody() {
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("dotnet-svcutil", "1.0.0.1")]
    public partial class SendDistinctBulkMessagesResponseBody {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="SendDistinctBulkMessagesResponse", Namespace="http://tempuri.org/", Order=0)]
        public SmsService.SendDistinctBulkMessagesResponseBodySendDistinctBulkMessagesResponse SendDistinctBulkMessagesResponse;
        
        public SendDistinctBulkMessagesResponseBody() {
        }
        
        public SendDistinctBulkMessagesResponseBody(SmsService.SendDistinctBulkMessagesResponseBodySendDistinctBulkMessagesResponse SendDistinctBulkMessagesResponse) {
            this.SendDistinctBulkMessagesResponse = SendDistinctBulkMessagesResponse;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("dotnet-svcutil", "1.0.0.1")]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class SendDistinctBulkMessagesViaDedicatedNumberRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public string AccountKey;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=1)]
        public string Reference;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=2)]
        public string SenderNumber;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=3)]
        public SmsService.ArrayOfString CellNumbers;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=4)]
        public SmsService.ArrayOfString MessageBodies;
        
        public SendDistinctBulkMessagesViaDedicatedNumberRequestBody() {
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("dotnet-svcutil", "1.0.0.1")]
    public partial class SendDistinctBulkMessagesViaDedicatedNumberResponseBody {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="SendDistinctBulkMessagesViaDedicatedNumberResponse", Namespace="http://tempuri.org/", Order=0)]
        public SmsService.SendDistinctBulkMessagesViaDedicatedNumberResponseBodySendDistinctBulkMessagesViaDedicatedNumberResponse SendDistinctBulkMessagesViaDedicatedNumberResponse;
        
        public SendDistinctBulkMessagesViaDedicatedNumberResponseBody() {
        }
        
        public SendDistinctBulkMessagesViaDedicatedNumberResponseBody(SmsService.SendDistinctBulkMessagesViaDedicatedNumberResponseBodySendDistinctBulkMessagesViaDedicatedNumberResponse SendDistinctBulkMessagesViaDedicatedNumberResponse) {
            this.SendDistinctBulkMessagesViaDedicatedNumberResponse = SendDistinctBulkMessagesViaDedicatedNumberResponse;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("dotnet-svcutil", "1.0.0.1")]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class LookupNumberRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public string AccountKey;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=1)]
        public string PhoneNumber;
        
        public LookupNumberRequestBody() {
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("dotnet-svcutil", "1.0.0.1")]
    public partial class LookupNumberResponseBody {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="LookupNumberResponse", Namespace="http://tempuri.org/", Order=0)]
        public SmsService.LookupNumberResponseBodyLookupNumberResponse LookupNumberResponse;
        
        public LookupNumberResponseBody() {
        }
        
        public LookupNumberResponseBody(SmsService.LookupNumberResponseBodyLookupNumberResponse LookupNumberResponse) {
            this.LookupNumberResponse = LookupNumberResponse;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("dotnet-svcutil", "1.0.0.1")]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class HLRLookupRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public string AccountKey;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=1)]
        public string PhoneNumber;
        
        public HLRLookupRequestBody() {
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("dotnet-svcutil", "1.0.0.1")]
    public partial class HLRLookupResponseBody {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="HLRLookupResponse", Namespace="http://tempuri.org/", Order=0)]
        public SmsService.HLRLookupResponseBodyHLRLookupResponse HLRLookupResponse;
        
        public HLRLookupResponseBody() {
        }
        
        public HLRLookupResponseBody(SmsService.HLRLookupResponseBodyHLRLookupResponse HLRLookupResponse) {
            this.HLRLookupResponse = HLRLookupResponse;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("dotnet-svcutil", "1.0.0.1")]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class LRNLookupRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public string AccountKey;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=1)]
        public string PhoneNumber;
        
        public LRNLookupRequestBody() {
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("dotnet-svcutil", "1.0.0.1")]
    public partial class LRNLookupResponseBody {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="LRNLookupResponse", Namespace="http://tempuri.org/", Order=0)]
        public SmsService.LRNLookupResponseBodyLRNLookupResponse LRNLookupResponse;
        
        public LRNLookupResponseBody() {
        }
        
        public LRNLookupResponseBody(SmsService.LRNLookupResponseBodyLRNLookupResponse LRNLookupResponse) {
            this.LRNLookupResponse = LRNLookupResponse;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("dotnet-svcutil", "1.0.0.1")]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class LRNLookupBulkRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public string AccountKey;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=1)]
        public SmsService.ArrayOfString PhoneNumbers;
        
        public LRNLookupBulkRequestBody() {
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("dotnet-svcutil", "1.0.0.1")]
    public partial class LRNLookupBulkResponseBody {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="LRNLookupBulkResponse", Namespace="http://tempuri.org/", Order=0)]
        public SmsService.LRNLookupBulkResponseBodyLRNLookupBulkResponse LRNLookupBulkResponse;
        
        public LRNLookupBulkResponseBody() {
        }
        
        public LRNLookupBulkResponseBody(SmsService.LRNLookupBulkResponseBodyLRNLookupBulkResponse LRNLookupBulkResponse) {
            this.LRNLookupBulkResponse = LRNLookupBulkResponse;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("dotnet-svcutil", "1.0.0.1")]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class HLRLookupBulkRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public string AccountKey;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=1)]
        public SmsService.ArrayOfString PhoneNumbers;
        
        public HLRLookupBulkRequestBody() {
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("dotnet-svcutil", "1.0.0.1")]
    public partial class HLRLookupBulkResponseBody {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="HLRLookupBulkResponse", Namespace="http://tempuri.org/", Order=0)]
        public SmsService.HLRLookupBulkResponseBodyHLRLookupBulkResponse HLRLookupBulkResponse;
        
        public HLRLookupBulkResponseBody() {
        }
        
        public HLRLookupBulkResponseBody(SmsService.HLRLookupBulkResponseBodyHLRLookupBulkResponse HLRLookupBulkResponse) {
            this.HLRLookupBulkResponse = HLRLookupBulkResponse;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("dotnet-svcutil", "1.0.0.1")]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class LookupNumberThenSendRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public string AccountKey;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=1)]
        public string PhoneNumber;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=2)]
        public string MessageBody;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=3)]
        public string Reference;
        
        public LookupNumberThenSendRequestBody() {
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("dotnet-svcutil", "1.0.0.1")]
    public partial class LookupNumberThenSendResponseBody {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="LookupNumberThenSendResponse", Namespace="http://tempuri.org/", Order=0)]
        public SmsService.LookupNumberThenSendResponseBodyLookupNumberThenSendResponse LookupNumberThenSendResponse;
        
        public LookupNumberThenSendResponseBody() {
        }
        
        public LookupNumberThenSendResponseBody(SmsService.LookupNumberThenSendResponseBodyLookupNumberThenSendResponse LookupNumberThenSendResponse) {
            this.LookupNumberThenSendResponse = LookupNumberThenSendResponse;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("dotnet-svcutil", "1.0.0.1")]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class GetPendingMessageCountRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public string AccountKey;
        
        public GetPendingMessageCountRequestBody() {
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("dotnet-svcutil", "1.0.0.1")]
    public partial class GetPendingMessageCountResponseBody {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="GetPendingMessageCountResponse", Namespace="http://tempuri.org/", Order=0)]
        public SmsService.GetPendingMessageCountResponseBodyGetPendingMessageCountResponse GetPendingMessageCountResponse;
        
        public GetPendingMessageCountResponseBody() {
        }
        
        public GetPendingMessageCountResponseBody(SmsService.GetPendingMessageCountResponseBodyGetPendingMessageCountResponse GetPendingMessageCountResponse) {
            this.GetPendingMessageCountResponse = GetPendingMessageCountResponse;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("dotnet-svcutil", "1.0.0.1")]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class TestSendMessageWithReferenceRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public string CellNumber;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=1)]
        public string MessageBody;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=2)]
        public string AccountKey;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=3)]
        public string Reference;
        
        public TestSendMessageWithReferenceRequestBody() {
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("dotnet-svcutil", "1.0.0.1")]
    public partial class TestSendMessageWithReferenceResponseBody {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="TestSendMessageWithReferenceResponse", Namespace="http://tempuri.org/", Order=0)]
        public SmsService.TestSendMessageWithReferenceResponseBodyTestSendMessageWithReferenceResponse TestSendMessageWithReferenceResponse;
        
        public TestSendMessageWithReferenceResponseBody() {
        }
        
        public TestSendMessageWithReferenceResponseBody(SmsService.TestSendMessageWithReferenceResponseBodyTestSendMessageWithReferenceResponse TestSendMessageWithReferenceResponse) {
            this.TestSendMessageWithReferenceResponse = TestSendMessageWithReferenceResponse;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("dotnet-svcutil", "1.0.0.1")]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class TestSendBulkMessageRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public string AccountKey;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=1)]
        public string MessageBody;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=2)]
        public string Reference;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=3)]
        public SmsService.ArrayOfString CellNumbers;
        
        public TestSendBulkMessageRequestBody() {
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("dotnet-svcutil", "1.0.0.1")]
    public partial class TestSendBulkMessageResponseBody {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="TestSendBulkMessageResponse", Namespace="http://tempuri.org/", Order=0)]
        public SmsService.TestSendBulkMessageResponseBodyTestSendBulkMessageResponse TestSendBulkMessageResponse;
        
        public TestSendBulkMessageResponseBody() {
        }
        
        public TestSendBulkMessageResponseBody(SmsService.TestSendBulkMessageResponseBodyTestSendBulkMessageResponse TestSendBulkMessageResponse) {
            this.TestSendBulkMessageResponse = TestSendBulkMessageResponse;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("dotnet-svcutil", "1.0.0.1")]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class CreateSubAccountRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public string MasterAccountKey;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=1)]
        public string CompanyName;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=2)]
        public string ContactFirstName;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=3)]
        public string ContactLastName;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=4)]
        public string EmailAddress;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=5)]
        public string CellNumber;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=6)]
        public string Password;
        
        public CreateSubAccountRequestBody() {
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("dotnet-svcutil", "1.0.0.1")]
    public partial class CreateSubAccountResponseBody {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="CreateSubAccountResponse", Namespace="http://tempuri.org/", Order=0)]
        public SmsService.CreateSubAccountResponseBodyCreateSubAccountResponse CreateSubAccountResponse;
        
        public CreateSubAccountResponseBody() {
        }
        
        public CreateSubAccountResponseBody(SmsService.CreateSubAccountResponseBodyCreateSubAccountResponse CreateSubAccountResponse) {
            this.CreateSubAccountResponse = CreateSubAccountResponse;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("dotnet-svcutil", "1.0.0.1")]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class ChangeForwardUrlRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public string AccountKey;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=1)]
        public string DedicatedNumber;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=2)]
        public string Url;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=3)]
        public string Method;
        
        public ChangeForwardUrlRequestBody() {
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("dotnet-svcutil", "1.0.0.1")]
    public partial class ChangeForwardUrlResponseBody {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="ChangeForwardUrlResponse", Namespace="http://tempuri.org/", Order=0)]
        public SmsService.ChangeForwardUrlResponseBodyChangeForwardUrlResponse ChangeForwardUrlResponse;
        
        public ChangeForwardUrlResponseBody() {
        }
        
        public ChangeForwardUrlResponseBody(SmsService.ChangeForwardUrlResponseBodyChangeForwardUrlResponse ChangeForwardUrlResponse) {
            this.ChangeForwardUrlResponse = ChangeForwardUrlResponse;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("dotnet-svcutil", "1.0.0.1")]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class ApplyCreditVoucherRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public string AccountKey;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=1)]
        public string VoucherCode;
        
        public ApplyCreditVoucherRequestBody() {
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("dotnet-svcutil", "1.0.0.1")]
    public partial class ApplyCreditVoucherResponseBody {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="ApplyCreditVoucherResponse", Namespace="http://tempuri.org/", Order=0)]
        public SmsService.ApplyCreditVoucherResponseBodyApplyCreditVoucherResponse ApplyCreditVoucherResponse;
        
        public ApplyCreditVoucherResponseBody() {
        }
        
        public ApplyCreditVoucherResponseBody(SmsService.ApplyCreditVoucherResponseBodyApplyCreditVoucherResponse ApplyCreditVoucherResponse) {
            this.ApplyCreditVoucherResponse = ApplyCreditVoucherResponse;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("dotnet-svcutil", "1.0.0.1")]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class GetIncomingMessageReportRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public string AccountKey;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=1)]
        public System.DateTime StartDate;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=2)]
        public System.DateTime EndDate;
        
        public GetIncomingMessageReportRequestBody() {
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("dotnet-svcutil", "1.0.0.1")]
    public partial class GetIncomingMessageReportResponseBody {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="GetIncomingMessageReportResponse", Namespace="http://tempuri.org/", Order=0)]
        public SmsService.GetIncomingMessageReportResponseBodyGetIncomingMessageReportResponse GetIncomingMessageReportResponse;
        
        public GetIncomingMessageReportResponseBody() {
        }
        
        public GetIncomingMessageReportResponseBody(SmsService.GetIncomingMessageReportResponseBodyGetIncomingMessageReportResponse GetIncomingMessageReportResponse) {
            this.GetIncomingMessageReportResponse = GetIncomingMessageReportResponse;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("dotnet-svcutil", "1.0.0.1")]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class GetOutgoingMessageReportRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public string AccountKey;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=1)]
        public System.DateTime StartDate;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=2)]
        public System.DateTime EndDate;
        
        public GetOutgoingMessageReportRequestBody() {
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("dotnet-svcutil", "1.0.0.1")]
    public partial class GetOutgoingMessageReportResponseBody {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="GetOutgoingMessageReportResponse", Namespace="http://tempuri.org/", Order=0)]
        public SmsService.GetOutgoingMessageReportResponseBodyGetOutgoingMessageReportResponse GetOutgoingMessageReportResponse;
        
        public GetOutgoingMessageReportResponseBody() {
        }
        
        public GetOutgoingMessageReportResponseBody(SmsService.GetOutgoingMessageReportResponseBodyGetOutgoingMessageReportResponse GetOutgoingMessageReportResponse) {
            this.GetOutgoingMessageReportResponse = GetOutgoingMessageReportResponse;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("dotnet-svcutil", "1.0.0.1")]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class GetAvailableNumbersRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public string AccountKey;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=1)]
        public string Country;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=2)]
        public string State;
        
        public GetAvailableNumbersRequestBody() {
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("dotnet-svcutil", "1.0.0.1")]
    public partial class GetAvailableNumbersResponseBody {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="GetAvailableNumbersResponse", Namespace="http://tempuri.org/", Order=0)]
        public SmsService.GetAvailableNumbersResponseBodyGetAvailableNumbersResponse GetAvailableNumbersResponse;
        
        public GetAvailableNumbersResponseBody() {
        }
        
        public GetAvailableNumbersResponseBody(SmsService.GetAvailableNumbersResponseBodyGetAvailableNumbersResponse GetAvailableNumbersResponse) {
            this.GetAvailableNumbersResponse = GetAvailableNumbersResponse;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("dotnet-svcutil", "1.0.0.1")]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class AssignAvailableNumberRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public string PayeeAccountKey;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=1)]
        public string AssignedAccountKey;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=2)]
        public string AssignedNumber;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=3)]
        public SmsService.ArrayOfString AdditionalAttributes;
        
        public AssignAvailableNumberRequestBody() {
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("dotnet-svcutil", "1.0.0.1")]
    public partial class AssignAvailableNumberResponseBody {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="AssignAvailableNumberResponse", Namespace="http://tempuri.org/", Order=0)]
        public SmsService.AssignAvailableNumberResponseBodyAssignAvailableNumberResponse AssignAvailableNumberResponse;
        
        public AssignAvailableNumberResponseBody() {
        }
        
        public AssignAvailableNumberResponseBody(SmsService.AssignAvailableNumberResponseBodyAssignAvailableNumberResponse AssignAvailableNumberResponse) {
            this.AssignAvailableNumberResponse = AssignAvailableNumberResponse;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("dotnet-svcutil", "1.0.0.1")]
    public class SendSMSSoapClient : System.ServiceModel.ClientBase<SendSMSSoap>, SendSMSSoap {
        
        public SendSMSSoapClient(EndpointConfiguration endpointConfiguration) : 
                base(SendSMSSoapClient.GetBindingForEndpoint(endpointConfiguration), SendSMSSoapClient.GetEndpointAddress(endpointConfiguration)) {
            this.Endpoint.Name = endpointConfiguration.ToString();
        }
        
        public SendSMSSoapClient(EndpointConfiguration endpointConfiguration, string remoteAddress) : 
                base(SendSMSSoapClient.GetBindingForEndpoint(endpointConfiguration), new System.ServiceModel.EndpointAddress(remoteAddress)) {
            this.Endpoint.Name = endpointConfiguration.ToString();
        }
        
        public SendSMSSoapClient(EndpointConfiguration endpointConfiguration, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(SendSMSSoapClient.GetBindingForEndpoint(endpointConfiguration), remoteAddress) {
            this.Endpoint.Name = endpointConfiguration.ToString();
        }
        
        public SendSMSSoapClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<SendMessageResponse> SendSMSSoap.SendMessageAsync(SendMessageRequest request) {
            return base.Channel.SendMessageAsync(request);
        }
        
        public System.Threading.Tasks.Task<SendMessageResponse> SendMessageAsync(string CellNumber, string MessageBody, string AccountKey) {
            SendMessageRequest inValue = new SendMessageRequest();
            inValue.Body = new SendMessageRequestBody();
            inValue.Body.CellNumber = CellNumber;
            inValue.Body.MessageBody = MessageBody;
            inValue.Body.AccountKey = AccountKey;
            return ((SendSMSSoap)(this)).SendMessageAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<SendMultimediaMessageResponse> SendSMSSoap.SendMultimediaMessageAsync(SendMultimediaMessageRequest request) {
            return base.Channel.SendMultimediaMessageAsync(request);
        }
        
        public System.Threading.Tasks.Task<SendMultimediaMessageResponse> SendMultimediaMessageAsync(string CellNumber, string ContentURL, string AccountKey) {
            SendMultimediaMessageRequest inValue = new SendMultimediaMessageRequest();
            inValue.Body = new SendMultimediaMessageRequestBody();
            inValue.Body.CellNumber = CellNumber;
            inValue.Body.ContentURL = ContentURL;
            inValue.Body.AccountKey = AccountKey;
            return ((SendSMSSoap)(this)).SendMultimediaMessageAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<SendMessageMultiRouteResponse> SendSMSSoap.SendMessageMultiRouteAsync(SendMessageMultiRouteRequest request) {
            return base.Channel.SendMessageMultiRouteAsync(request);
        }
        
        public System.Threading.Tasks.Task<SendMessageMultiRouteResponse> SendMessageMultiRouteAsync(string CellNumber, string MessageBody, string AccountKey) {
            SendMessageMultiRouteRequest inValue = new SendMessageMultiRouteRequest();
            inValue.Body = new SendMessageMultiRouteRequestBody();
            inValue.Body.CellNumber = CellNumber;
            inValue.Body.MessageBody = MessageBody;
            inValue.Body.AccountKey = AccountKey;
            return ((SendSMSSoap)(this)).SendMessageMultiRouteAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<SendMultiMessageWithReferenceResponse> SendSMSSoap.SendMultiMessageWithReferenceAsync(SendMultiMessageWithReferenceRequest request) {
            return base.Channel.SendMultiMessageWithReferenceAsync(request);
        }
        
        public System.Threading.Tasks.Task<SendMultiMessageWithReferenceResponse> SendMultiMessageWithReferenceAsync(string CellNumber, string MessageBody, string AccountKey, string Reference) {
            SendMultiMessageWithReferenceRequest inValue = new SendMultiMessageWithReferenceRequest();
            inValue.Body = new SendMultiMessageWithReferenceRequestBody();
            inValue.Body.CellNumber = CellNumber;
            inValue.Body.MessageBody = MessageBody;
            inValue.Body.AccountKey = AccountKey;
            inValue.Body.Reference = Reference;
            return ((SendSMSSoap)(this)).SendMultiMessageWithReferenceAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<SendMessageWithReferenceResponse> SendSMSSoap.SendMessageWithReferenceAsync(SendMessageWithReferenceRequest request) {
            return base.Channel.SendMessageWithReferenceAsync(request);
        }
        
        public System.Threading.Tasks.Task<SendMessageWithReferenceResponse> SendMessageWithReferenceAsync(string CellNumber, string MessageBody, string AccountKey, string Reference) {
            SendMessageWithReferenceRequest inValue = new SendMessageWithReferenceRequest();
            inValue.Body = new SendMessageWithReferenceRequestBody();
            inValue.Body.CellNumber = CellNumber;
            inValue.Body.MessageBody = MessageBody;
            inValue.Body.AccountKey = AccountKey;
            inValue.Body.Reference = Reference;
            return ((SendSMSSoap)(this)).SendMessageWithReferenceAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<SendUnicodeMessageResponse> SendSMSSoap.SendUnicodeMessageAsync(SendUnicodeMessageRequest request) {
            return base.Channel.SendUnicodeMessageAsync(request);
        }
        
        public System.Threading.Tasks.Task<SendUnicodeMessageResponse> SendUnicodeMessageAsync(string CellNumber, string MessageBody, string AccountKey, string Reference) {
            SendUnicodeMessageRequest inValue = new SendUnicodeMessageRequest();
            inValue.Body = new SendUnicodeMessageRequestBody();
            inValue.Body.CellNumber = CellNumber;
            inValue.Body.MessageBody = MessageBody;
            inValue.Body.AccountKey = AccountKey;
            inValue.Body.Reference = Reference;
            return ((SendSMSSoap)(this)).SendUnicodeMessageAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<SendUnicodeMessageMultiResponse> SendSMSSoap.SendUnicodeMessageMultiAsync(SendUnicodeMessageMultiRequest request) {
            return base.Channel.SendUnicodeMessageMultiAsync(request);
        }
        
        public System.Threading.Tasks.Task<SendUnicodeMessageMultiResponse> SendUnicodeMessageMultiAsync(string CellNumber, string MessageBody, string AccountKey, string Reference) {
            SendUnicodeMessageMultiRequest inValue = new SendUnicodeMessageMultiRequest();
            inValue.Body = new SendUnicodeMessageMultiRequestBody();
            inValue.Body.CellNumber = CellNumber;
            inValue.Body.MessageBody = MessageBody;
            inValue.Body.AccountKey = AccountKey;
            inValue.Body.Reference = Reference;
            return ((SendSMSSoap)(this)).SendUnicodeMessageMultiAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<SendMessageWithPriorityResponse> SendSMSSoap.SendMessageWithPriorityAsync(SendMessageWithPriorityRequest request) {
            return base.Channel.SendMessageWithPriorityAsync(request);
        }
        
        public System.Threading.Tasks.Task<SendMessageWithPriorityResponse> SendMessageWithPriorityAsync(string CellNumber, string MessageBody, string AccountKey, string Reference, int Priority) {
            SendMessageWithPriorityRequest inValue = new SendMessageWithPriorityRequest();
            inValue.Body = new SendMessageWithPriorityRequestBody();
            inValue.Body.CellNumber = CellNumber;
            inValue.Body.MessageBody = MessageBody;
            inValue.Body.AccountKey = AccountKey;
            inValue.Body.Reference = Reference;
            inValue.Body.Priority = Priority;
            return ((SendSMSSoap)(this)).SendMessageWithPriorityAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<SendUnicodeMessageExtendedResponse> SendSMSSoap.SendUnicodeMessageExtendedAsync(SendUnicodeMessageExtendedRequest request) {
            return base.Channel.SendUnicodeMessageExtendedAsync(request);
        }
        
        public System.Threading.Tasks.Task<SendUnicodeMessageExtendedResponse> SendUnicodeMessageExtendedAsync(string CellNumber, string MessageBody, string AccountKey, string Reference) {
            SendUnicodeMessageExtendedRequest inValue = new SendUnicodeMessageExtendedRequest();
            inValue.Body = new SendUnicodeMessageExtendedRequestBody();
            inValue.Body.CellNumber = CellNumber;
            inValue.Body.MessageBody = MessageBody;
            inValue.Body.AccountKey = AccountKey;
            inValue.Body.Reference = Reference;
            return ((SendSMSSoap)(this)).SendUnicodeMessageExtendedAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<SendMessageWithReferenceExtendedResponse> SendSMSSoap.SendMessageWithReferenceExtendedAsync(SendMessageWithReferenceExtendedRequest request) {
            return base.Channel.SendMessageWithReferenceExtendedAsync(request);
        }
        
        public System.Threading.Tasks.Task<SendMessageWithReferenceExtendedResponse> SendMessageWithReferenceExtendedAsync(string CellNumber, string MessageBody, string AccountKey, string Reference) {
            SendMessageWithReferenceExtendedRequest inValue = new SendMessageWithReferenceExtendedRequest();
            inValue.Body = new SendMessageWithReferenceExtendedRequestBody();
            inValue.Body.CellNumber = CellNumber;
            inValue.Body.MessageBody = MessageBody;
            inValue.Body.AccountKey = AccountKey;
            inValue.Body.Reference = Reference;
            return ((SendSMSSoap)(this)).SendMessageWithReferenceExtendedAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<SendMessageWithPriorityExtendedResponse> SendSMSSoap.SendMessageWithPriorityExtendedAsync(SendMessageWithPriorityExtendedRequest request) {
            return base.Channel.SendMessageWithPriorityExtendedAsync(request);
        }
        
        public System.Threading.Tasks.Task<SendMessageWithPriorityExtendedResponse> SendMessageWithPriorityExtendedAsync(string CellNumber, string MessageBody, string AccountKey, string Reference, int Priority) {
            SendMessageWithPriorityExtendedRequest inValue = new SendMessageWithPriorityExtendedRequest();
            inValue.Body = new SendMessageWithPriorityExtendedRequestBody();
            inValue.Body.CellNumber = CellNumber;
            inValue.Body.MessageBody = MessageBody;
            inValue.Body.AccountKey = AccountKey;
            inValue.Body.Reference = Reference;
            inValue.Body.Priority = Priority;
            return ((SendSMSSoap)(this)).SendMessageWithPriorityExtendedAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<SendMessageExtendedResponse> SendSMSSoap.SendMessageExtendedAsync(SendMessageExtendedRequest request) {
            return base.Channel.SendMessageExtendedAsync(request);
        }
        
        public System.Threading.Tasks.Task<SendMessageExtendedResponse> SendMessageExtendedAsync(string CellNumber, string MessageBody, string AccountKey) {
            SendMessageExtendedRequest inValue = new SendMessageExtendedRequest();
            inValue.Body = new SendMessageExtendedRequestBody();
            inValue.Body.CellNumber = CellNumber;
            inValue.Body.MessageBody = MessageBody;
            inValue.Body.AccountKey = AccountKey;
            return ((SendSMSSoap)(this)).SendMessageExtendedAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<SendInternationalMessageResponse> SendSMSSoap.SendInternationalMessageAsync(SendInternationalMessageRequest request) {
            return base.Channel.SendInternationalMessageAsync(request);
        }
        
        public System.Threading.Tasks.Task<SendInternationalMessageResponse> SendInternationalMessageAsync(string CellNumber, string MessageBody, string AccountKey, string Reference, string SenderID) {
            SendInternationalMessageRequest inValue = new SendInternationalMessageRequest();
            inValue.Body = new SendInternationalMessageRequestBody();
            inValue.Body.CellNumber = CellNumber;
            inValue.Body.MessageBody = MessageBody;
            inValue.Body.AccountKey = AccountKey;
            inValue.Body.Reference = Reference;
            inValue.Body.SenderID = SenderID;
            return ((SendSMSSoap)(this)).SendInternationalMessageAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<SendMessageViaDedicatedNumberResponse> SendSMSSoap.SendMessageViaDedicatedNumberAsync(SendMessageViaDedicatedNumberRequest request) {
            return base.Channel.SendMessageViaDedicatedNumberAsync(request);
        }
        
        public System.Threading.Tasks.Task<SendMessageViaDedicatedNumberResponse> SendMessageViaDedicatedNumberAsync(string CellNumber, string MessageBody, string AccountKey, string Reference, string SenderNumber) {
            SendMessageViaDedicatedNumberRequest inValue = new SendMessageViaDedicatedNumberRequest();
            inValue.Body = new SendMessageViaDedicatedNumberRequestBody();
            inValue.Body.CellNumber = CellNumber;
            inValue.Body.MessageBody = MessageBody;
            inValue.Body.AccountKey = AccountKey;
            inValue.Body.Reference = Reference;
            inValue.Body.SenderNumber = SenderNumber;
            return ((SendSMSSoap)(this)).SendMessageViaDedicatedNumberAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<SendMessageViaDedicatedNumberExtendedResponse> SendSMSSoap.SendMessageViaDedicatedNumberExtendedAsync(SendMessageViaDedicatedNumberExtendedRequest request) {
            return base.Channel.SendMessageViaDedicatedNumberExtendedAsync(request);
        }
        
        public System.Threading.Tasks.Task<SendMessageViaDedicatedNumberExtendedResponse> SendMessageViaDedicatedNumberExtendedAsync(string CellNumber, string MessageBody, string AccountKey, string Reference, string SenderNumber) {
            SendMessageViaDedicatedNumberExtendedRequest inValue = new SendMessageViaDedicatedNumberExtendedRequest();
            inValue.Body = new SendMessageViaDedicatedNumberExtendedRequestBody();
            inValue.Body.CellNumber = CellNumber;
            inValue.Body.MessageBody = MessageBody;
            inValue.Body.AccountKey = AccountKey;
            inValue.Body.Reference = Reference;
            inValue.Body.SenderNumber = SenderNumber;
            return ((SendSMSSoap)(this)).SendMessageViaDedicatedNumberExtendedAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetSentMessagesResponse> SendSMSSoap.GetSentMessagesAsync(GetSentMessagesRequest request) {
            return base.Channel.GetSentMessagesAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetSentMessagesResponse> GetSentMessagesAsync(string AccountKey, int MessageCount) {
            GetSentMessagesRequest inValue = new GetSentMessagesRequest();
            inValue.Body = new GetSentMessagesRequestBody();
            inValue.Body.AccountKey = AccountKey;
            inValue.Body.MessageCount = MessageCount;
            return ((SendSMSSoap)(this)).GetSentMessagesAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetUnsentMessagesResponse> SendSMSSoap.GetUnsentMessagesAsync(GetUnsentMessagesRequest request) {
            return base.Channel.GetUnsentMessagesAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetUnsentMessagesResponse> GetUnsentMessagesAsync(string AccountKey, System.DateTime DateFrom, System.DateTime DateTo, int MessageStatus) {
            GetUnsentMessagesRequest inValue = new GetUnsentMessagesRequest();
            inValue.Body = new GetUnsentMessagesRequestBody();
            inValue.Body.AccountKey = AccountKey;
            inValue.Body.DateFrom = DateFrom;
            inValue.Body.DateTo = DateTo;
            inValue.Body.MessageStatus = MessageStatus;
            return ((SendSMSSoap)(this)).GetUnsentMessagesAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetSentMessagesAfterIDResponse> SendSMSSoap.GetSentMessagesAfterIDAsync(GetSentMessagesAfterIDRequest request) {
            return base.Channel.GetSentMessagesAfterIDAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetSentMessagesAfterIDResponse> GetSentMessagesAfterIDAsync(string AccountKey, int MessageNumber) {
            GetSentMessagesAfterIDRequest inValue = new GetSentMessagesAfterIDRequest();
            inValue.Body = new GetSentMessagesAfterIDRequestBody();
            inValue.Body.AccountKey = AccountKey;
            inValue.Body.MessageNumber = MessageNumber;
            return ((SendSMSSoap)(this)).GetSentMessagesAfterIDAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetSentMessagesByReferenceResponse> SendSMSSoap.GetSentMessagesByReferenceAsync(GetSentMessagesByReferenceRequest request) {
            return base.Channel.GetSentMessagesByReferenceAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetSentMessagesByReferenceResponse> GetSentMessagesByReferenceAsync(string AccountKey, string Reference) {
            GetSentMessagesByReferenceRequest inValue = new GetSentMessagesByReferenceRequest();
            inValue.Body = new GetSentMessagesByReferenceRequestBody();
            inValue.Body.AccountKey = AccountKey;
            inValue.Body.Reference = Reference;
            return ((SendSMSSoap)(this)).GetSentMessagesByReferenceAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetSentMessagesByReferenceAfterIDResponse> SendSMSSoap.GetSentMessagesByReferenceAfterIDAsync(GetSentMessagesByReferenceAfterIDRequest request) {
            return base.Channel.GetSentMessagesByReferenceAfterIDAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetSentMessagesByReferenceAfterIDResponse> GetSentMessagesByReferenceAfterIDAsync(string AccountKey, string Reference, int MessageNumber) {
            GetSentMessagesByReferenceAfterIDRequest inValue = new GetSentMessagesByReferenceAfterIDRequest();
            inValue.Body = new GetSentMessagesByReferenceAfterIDRequestBody();
            inValue.Body.AccountKey = AccountKey;
            inValue.Body.Reference = Reference;
            inValue.Body.MessageNumber = MessageNumber;
            return ((SendSMSSoap)(this)).GetSentMessagesByReferenceAfterIDAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetSentMessagesAfterIDSimpleResponse> SendSMSSoap.GetSentMessagesAfterIDSimpleAsync(GetSentMessagesAfterIDSimpleRequest request) {
            return base.Channel.GetSentMessagesAfterIDSimpleAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetSentMessagesAfterIDSimpleResponse> GetSentMessagesAfterIDSimpleAsync(string AccountKey, int MessageNumber) {
            GetSentMessagesAfterIDSimpleRequest inValue = new GetSentMessagesAfterIDSimpleRequest();
            inValue.Body = new GetSentMessagesAfterIDSimpleRequestBody();
            inValue.Body.AccountKey = AccountKey;
            inValue.Body.MessageNumber = MessageNumber;
            return ((SendSMSSoap)(this)).GetSentMessagesAfterIDSimpleAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetIncomingMessagesByReferenceResponse> SendSMSSoap.GetIncomingMessagesByReferenceAsync(GetIncomingMessagesByReferenceRequest request) {
            return base.Channel.GetIncomingMessagesByReferenceAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetIncomingMessagesByReferenceResponse> GetIncomingMessagesByReferenceAsync(string AccountKey, int MessageCount, string Reference) {
            GetIncomingMessagesByReferenceRequest inValue = new GetIncomingMessagesByReferenceRequest();
            inValue.Body = new GetIncomingMessagesByReferenceRequestBody();
            inValue.Body.AccountKey = AccountKey;
            inValue.Body.MessageCount = MessageCount;
            inValue.Body.Reference = Reference;
            return ((SendSMSSoap)(this)).GetIncomingMessagesByReferenceAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetRepliesToMessageResponse> SendSMSSoap.GetRepliesToMessageAsync(GetRepliesToMessageRequest request) {
            return base.Channel.GetRepliesToMessageAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetRepliesToMessageResponse> GetRepliesToMessageAsync(string AccountKey, int MessageID) {
            GetRepliesToMessageRequest inValue = new GetRepliesToMessageRequest();
            inValue.Body = new GetRepliesToMessageRequestBody();
            inValue.Body.AccountKey = AccountKey;
            inValue.Body.MessageID = MessageID;
            return ((SendSMSSoap)(this)).GetRepliesToMessageAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetIncomingMessagesResponse> SendSMSSoap.GetIncomingMessagesAsync(GetIncomingMessagesRequest request) {
            return base.Channel.GetIncomingMessagesAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetIncomingMessagesResponse> GetIncomingMessagesAsync(string AccountKey, int MessageCount) {
            GetIncomingMessagesRequest inValue = new GetIncomingMessagesRequest();
            inValue.Body = new GetIncomingMessagesRequestBody();
            inValue.Body.AccountKey = AccountKey;
            inValue.Body.MessageCount = MessageCount;
            return ((SendSMSSoap)(this)).GetIncomingMessagesAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetIncomingMessagesByReferenceAfterIDResponse> SendSMSSoap.GetIncomingMessagesByReferenceAfterIDAsync(GetIncomingMessagesByReferenceAfterIDRequest request) {
            return base.Channel.GetIncomingMessagesByReferenceAfterIDAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetIncomingMessagesByReferenceAfterIDResponse> GetIncomingMessagesByReferenceAfterIDAsync(string AccountKey, int MessageNumber, string Reference) {
            GetIncomingMessagesByReferenceAfterIDRequest inValue = new GetIncomingMessagesByReferenceAfterIDRequest();
            inValue.Body = new GetIncomingMessagesByReferenceAfterIDRequestBody();
            inValue.Body.AccountKey = AccountKey;
            inValue.Body.MessageNumber = MessageNumber;
            inValue.Body.Reference = Reference;
            return ((SendSMSSoap)(this)).GetIncomingMessagesByReferenceAfterIDAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetIncomingMessagesAfterIDResponse> SendSMSSoap.GetIncomingMessagesAfterIDAsync(GetIncomingMessagesAfterIDRequest request) {
            return base.Channel.GetIncomingMessagesAfterIDAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetIncomingMessagesAfterIDResponse> GetIncomingMessagesAfterIDAsync(string AccountKey, int MessageNumber) {
            GetIncomingMessagesAfterIDRequest inValue = new GetIncomingMessagesAfterIDRequest();
            inValue.Body = new GetIncomingMessagesAfterIDRequestBody();
            inValue.Body.AccountKey = AccountKey;
            inValue.Body.MessageNumber = MessageNumber;
            return ((SendSMSSoap)(this)).GetIncomingMessagesAfterIDAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetIncomingMessagesAfterIDExtendedResponse> SendSMSSoap.GetIncomingMessagesAfterIDExtendedAsync(GetIncomingMessagesAfterIDExtendedRequest request) {
            return base.Channel.GetIncomingMessagesAfterIDExtendedAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetIncomingMessagesAfterIDExtendedResponse> GetIncomingMessagesAfterIDExtendedAsync(string AccountKey, int MessageNumber) {
            GetIncomingMessagesAfterIDExtendedRequest inValue = new GetIncomingMessagesAfterIDExtendedRequest();
            inValue.Body = new GetIncomingMessagesAfterIDExtendedRequestBody();
            inValue.Body.AccountKey = AccountKey;
            inValue.Body.MessageNumber = MessageNumber;
            return ((SendSMSSoap)(this)).GetIncomingMessagesAfterIDExtendedAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<SendBulkUnicodeMessageResponse> SendSMSSoap.SendBulkUnicodeMessageAsync(SendBulkUnicodeMessageRequest request) {
            return base.Channel.SendBulkUnicodeMessageAsync(request);
        }
        
        public System.Threading.Tasks.Task<SendBulkUnicodeMessageResponse> SendBulkUnicodeMessageAsync(string AccountKey, string MessageBody, string Reference, ArrayOfString CellNumbers) {
            SendBulkUnicodeMessageRequest inValue = new SendBulkUnicodeMessageRequest();
            inValue.Body = new SendBulkUnicodeMessageRequestBody();
            inValue.Body.AccountKey = AccountKey;
            inValue.Body.MessageBody = MessageBody;
            inValue.Body.Reference = Reference;
            inValue.Body.CellNumbers = CellNumbers;
            return ((SendSMSSoap)(this)).SendBulkUnicodeMessageAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<SendBulkMessageResponse> SendSMSSoap.SendBulkMessageAsync(SendBulkMessageRequest request) {
            return base.Channel.SendBulkMessageAsync(request);
        }
        
        public System.Threading.Tasks.Task<SendBulkMessageResponse> SendBulkMessageAsync(string AccountKey, string MessageBody, string Reference, ArrayOfString CellNumbers) {
            SendBulkMessageRequest inValue = new SendBulkMessageRequest();
            inValue.Body = new SendBulkMessageRequestBody();
            inValue.Body.AccountKey = AccountKey;
            inValue.Body.MessageBody = MessageBody;
            inValue.Body.Reference = Reference;
            inValue.Body.CellNumbers = CellNumbers;
            return ((SendSMSSoap)(this)).SendBulkMessageAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetGrextIncomingMessagesAfterIDResponse> SendSMSSoap.GetGrextIncomingMessagesAfterIDAsync(GetGrextIncomingMessagesAfterIDRequest request) {
            return base.Channel.GetGrextIncomingMessagesAfterIDAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetGrextIncomingMessagesAfterIDResponse> GetGrextIncomingMessagesAfterIDAsync(string AccountKey, int MessageNumber) {
            GetGrextIncomingMessagesAfterIDRequest inValue = new GetGrextIncomingMessagesAfterIDRequest();
            inValue.Body = new GetGrextIncomingMessagesAfterIDRequestBody();
            inValue.Body.AccountKey = AccountKey;
            inValue.Body.MessageNumber = MessageNumber;
            return ((SendSMSSoap)(this)).GetGrextIncomingMessagesAfterIDAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetRemainingMessageCountResponse> SendSMSSoap.GetRemainingMessageCountAsync(GetRemainingMessageCountRequest request) {
            return base.Channel.GetRemainingMessageCountAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetRemainingMessageCountResponse> GetRemainingMessageCountAsync(string AccountKey) {
            GetRemainingMessageCountRequest inValue = new GetRemainingMessageCountRequest();
            inValue.Body = new GetRemainingMessageCountRequestBody();
            inValue.Body.AccountKey = AccountKey;
            return ((SendSMSSoap)(this)).GetRemainingMessageCountAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetCreditsUsedInDateRangeResponse> SendSMSSoap.GetCreditsUsedInDateRangeAsync(GetCreditsUsedInDateRangeRequest request) {
            return base.Channel.GetCreditsUsedInDateRangeAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetCreditsUsedInDateRangeResponse> GetCreditsUsedInDateRangeAsync(string AccountKey, System.DateTime DateFrom, System.DateTime DateTo) {
            GetCreditsUsedInDateRangeRequest inValue = new GetCreditsUsedInDateRangeRequest();
            inValue.Body = new GetCreditsUsedInDateRangeRequestBody();
            inValue.Body.AccountKey = AccountKey;
            inValue.Body.DateFrom = DateFrom;
            inValue.Body.DateTo = DateTo;
            return ((SendSMSSoap)(this)).GetCreditsUsedInDateRangeAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<MoveCreditsToClientResponse> SendSMSSoap.MoveCreditsToClientAsync(MoveCreditsToClientRequest request) {
            return base.Channel.MoveCreditsToClientAsync(request);
        }
        
        public System.Threading.Tasks.Task<MoveCreditsToClientResponse> MoveCreditsToClientAsync(string MasterAccountKey, string ClientAccountKey, int NumberOfCredits) {
            MoveCreditsToClientRequest inValue = new MoveCreditsToClientRequest();
            inValue.Body = new MoveCreditsToClientRequestBody();
            inValue.Body.MasterAccountKey = MasterAccountKey;
            inValue.Body.ClientAccountKey = ClientAccountKey;
            inValue.Body.NumberOfCredits = NumberOfCredits;
            return ((SendSMSSoap)(this)).MoveCreditsToClientAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetOutgoingMessageResponse> SendSMSSoap.GetOutgoingMessageAsync(GetOutgoingMessageRequest request) {
            return base.Channel.GetOutgoingMessageAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetOutgoingMessageResponse> GetOutgoingMessageAsync(int messageID, string accountKey) {
            GetOutgoingMessageRequest inValue = new GetOutgoingMessageRequest();
            inValue.Body = new GetOutgoingMessageRequestBody();
            inValue.Body.messageID = messageID;
            inValue.Body.accountKey = accountKey;
            return ((SendSMSSoap)(this)).GetOutgoingMessageAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetIncomingMessageResponse> SendSMSSoap.GetIncomingMessageAsync(GetIncomingMessageRequest request) {
            return base.Channel.GetIncomingMessageAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetIncomingMessageResponse> GetIncomingMessageAsync(int messageID, string accountKey) {
            GetIncomingMessageRequest inValue = new GetIncomingMessageRequest();
            inValue.Body = new GetIncomingMessageRequestBody();
            inValue.Body.messageID = messageID;
            inValue.Body.accountKey = accountKey;
            return ((SendSMSSoap)(this)).GetIncomingMessageAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<SendTemplatedBulkMessageWithOptionsResponse> SendSMSSoap.SendTemplatedBulkMessageWithOptionsAsync(SendTemplatedBulkMessageWithOptionsRequest request) {
            return base.Channel.SendTemplatedBulkMessageWithOptionsAsync(request);
        }
        
        public System.Threading.Tasks.Task<SendTemplatedBulkMessageWithOptionsResponse> SendTemplatedBulkMessageWithOptionsAsync(string AccountKey, string TemplateBody, string Reference, ArrayOfString CellNumbers, ArrayOfString[] Args, ArrayOfString Options) {
            SendTemplatedBulkMessageWithOptionsRequest inValue = new SendTemplatedBulkMessageWithOptionsRequest();
            inValue.Body = new SendTemplatedBulkMessageWithOptionsRequestBody();
            inValue.Body.AccountKey = AccountKey;
            inValue.Body.TemplateBody = TemplateBody;
            inValue.Body.Reference = Reference;
            inValue.Body.CellNumbers = CellNumbers;
            inValue.Body.Args = Args;
            inValue.Body.Options = Options;
            return ((SendSMSSoap)(this)).SendTemplatedBulkMessageWithOptionsAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<SendBulkMessageWithOptionsResponse> SendSMSSoap.SendBulkMessageWithOptionsAsync(SendBulkMessageWithOptionsRequest request) {
            return base.Channel.SendBulkMessageWithOptionsAsync(request);
        }
        
        public System.Threading.Tasks.Task<SendBulkMessageWithOptionsResponse> SendBulkMessageWithOptionsAsync(string AccountKey, string MessageBody, string Reference, ArrayOfString CellNumbers, ArrayOfString Options) {
            SendBulkMessageWithOptionsRequest inValue = new SendBulkMessageWithOptionsRequest();
            inValue.Body = new SendBulkMessageWithOptionsRequestBody();
            inValue.Body.AccountKey = AccountKey;
            inValue.Body.MessageBody = MessageBody;
            inValue.Body.Reference = Reference;
            inValue.Body.CellNumbers = CellNumbers;
            inValue.Body.Options = Options;
            return ((SendSMSSoap)(this)).SendBulkMessageWithOptionsAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<SendDistinctBulkMessagesResponse> SendSMSSoap.SendDistinctBulkMessagesAsync(SendDistinctBulkMessagesRequest request) {
            return base.Channel.SendDistinctBulkMessagesAsync(request);
        }
        
        public System.Threading.Tasks.Task<SendDistinctBulkMessagesResponse> SendDistinctBulkMessagesAsync(string AccountKey, string Reference, ArrayOfString CellNumbers, ArrayOfString MessageBodies) {
            SendDistinctBulkMessagesRequest inValue = new SendDistinctBulkMessagesRequest();
            inValue.Body = new SendDistinctBulkMessagesRequestBody();
            inValue.Body.AccountKey = AccountKey;
            inValue.Body.Reference = Reference;
            inValue.Body.CellNumbers = CellNumbers;
            inValue.Body.MessageBodies = MessageBodies;
            return ((SendSMSSoap)(this)).SendDistinctBulkMessagesAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<SendDistinctBulkMessagesViaDedicatedNumberResponse> SendSMSSoap.SendDistinctBulkMessagesViaDedicatedNumberAsync(SendDistinctBulkMessagesViaDedicatedNumberRequest request) {
            return base.Channel.SendDistinctBulkMessagesViaDedicatedNumberAsync(request);
        }
        
        public System.Threading.Tasks.Task<SendDistinctBulkMessagesViaDedicatedNumberResponse> SendDistinctBulkMessagesViaDedicatedNumberAsync(string AccountKey, string Reference, string SenderNumber, ArrayOfString CellNumbers, ArrayOfString MessageBodies) {
            SendDistinctBulkMessagesViaDedicatedNumberRequest inValue = new SendDistinctBulkMessagesViaDedicatedNumberRequest();
            inValue.Body = new SendDistinctBulkMessagesViaDedicatedNumberRequestBody();
            inValue.Body.AccountKey = AccountKey;
            inValue.Body.Reference = Reference;
            inValue.Body.SenderNumber = SenderNumber;
            inValue.Body.CellNumbers = CellNumbers;
            inValue.Body.MessageBodies = MessageBodies;
            return ((SendSMSSoap)(this)).SendDistinctBulkMessagesViaDedicatedNumberAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<LookupNumberResponse> SendSMSSoap.LookupNumberAsync(LookupNumberRequest request) {
            return base.Channel.LookupNumberAsync(request);
        }
        
        public System.Threading.Tasks.Task<LookupNumberResponse> LookupNumberAsync(string AccountKey, string PhoneNumber) {
            LookupNumberRequest inValue = new LookupNumberRequest();
            inValue.Body = new LookupNumberRequestBody();
            inValue.Body.AccountKey = AccountKey;
            inValue.Body.PhoneNumber = PhoneNumber;
            return ((SendSMSSoap)(this)).LookupNumberAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<HLRLookupResponse> SendSMSSoap.HLRLookupAsync(HLRLookupRequest request) {
            return base.Channel.HLRLookupAsync(request);
        }
        
        public System.Threading.Tasks.Task<HLRLookupResponse> HLRLookupAsync(string AccountKey, string PhoneNumber) {
            HLRLookupRequest inValue = new HLRLookupRequest();
            inValue.Body = new HLRLookupRequestBody();
            inValue.Body.AccountKey = AccountKey;
            inValue.Body.PhoneNumber = PhoneNumber;
            return ((SendSMSSoap)(this)).HLRLookupAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<LRNLookupResponse> SendSMSSoap.LRNLookupAsync(LRNLookupRequest request) {
            return base.Channel.LRNLookupAsync(request);
        }
        
        public System.Threading.Tasks.Task<LRNLookupResponse> LRNLookupAsync(string AccountKey, string PhoneNumber) {
            LRNLookupRequest inValue = new LRNLookupRequest();
            inValue.Body = new LRNLookupRequestBody();
            inValue.Body.AccountKey = AccountKey;
            inValue.Body.PhoneNumber = PhoneNumber;
            return ((SendSMSSoap)(this)).LRNLookupAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<LRNLookupBulkResponse> SendSMSSoap.LRNLookupBulkAsync(LRNLookupBulkRequest request) {
            return base.Channel.LRNLookupBulkAsync(request);
        }
        
        public System.Threading.Tasks.Task<LRNLookupBulkResponse> LRNLookupBulkAsync(string AccountKey, ArrayOfString PhoneNumbers) {
            LRNLookupBulkRequest inValue = new LRNLookupBulkRequest();
            inValue.Body = new LRNLookupBulkRequestBody();
            inValue.Body.AccountKey = AccountKey;
            inValue.Body.PhoneNumbers = PhoneNumbers;
            return ((SendSMSSoap)(this)).LRNLookupBulkAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<HLRLookupBulkResponse> SendSMSSoap.HLRLookupBulkAsync(HLRLookupBulkRequest request) {
            return base.Channel.HLRLookupBulkAsync(request);
        }
        
        public System.Threading.Tasks.Task<HLRLookupBulkResponse> HLRLookupBulkAsync(string AccountKey, ArrayOfString PhoneNumbers) {
            HLRLookupBulkRequest inValue = new HLRLookupBulkRequest();
            inValue.Body = new HLRLookupBulkRequestBody();
            inValue.Body.AccountKey = AccountKey;
            inValue.Body.PhoneNumbers = PhoneNumbers;
            return ((SendSMSSoap)(this)).HLRLookupBulkAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<LookupNumberThenSendResponse> SendSMSSoap.LookupNumberThenSendAsync(LookupNumberThenSendRequest request) {
            return base.Channel.LookupNumberThenSendAsync(request);
        }
        
        public System.Threading.Tasks.Task<LookupNumberThenSendResponse> LookupNumberThenSendAsync(string AccountKey, string PhoneNumber, string MessageBody, string Reference) {
            LookupNumberThenSendRequest inValue = new LookupNumberThenSendRequest();
            inValue.Body = new LookupNumberThenSendRequestBody();
            inValue.Body.AccountKey = AccountKey;
            inValue.Body.PhoneNumber = PhoneNumber;
            inValue.Body.MessageBody = MessageBody;
            inValue.Body.Reference = Reference;
            return ((SendSMSSoap)(this)).LookupNumberThenSendAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetPendingMessageCountResponse> SendSMSSoap.GetPendingMessageCountAsync(GetPendingMessageCountRequest request) {
            return base.Channel.GetPendingMessageCountAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetPendingMessageCountResponse> GetPendingMessageCountAsync(string AccountKey) {
            GetPendingMessageCountRequest inValue = new GetPendingMessageCountRequest();
            inValue.Body = new GetPendingMessageCountRequestBody();
            inValue.Body.AccountKey = AccountKey;
            return ((SendSMSSoap)(this)).GetPendingMessageCountAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<TestSendMessageWithReferenceResponse> SendSMSSoap.TestSendMessageWithReferenceAsync(TestSendMessageWithReferenceRequest request) {
            return base.Channel.TestSendMessageWithReferenceAsync(request);
        }
        
        public System.Threading.Tasks.Task<TestSendMessageWithReferenceResponse> TestSendMessageWithReferenceAsync(string CellNumber, string MessageBody, string AccountKey, string Reference) {
            TestSendMessageWithReferenceRequest inValue = new TestSendMessageWithReferenceRequest();
            inValue.Body = new TestSendMessageWithReferenceRequestBody();
            inValue.Body.CellNumber = CellNumber;
            inValue.Body.MessageBody = MessageBody;
            inValue.Body.AccountKey = AccountKey;
            inValue.Body.Reference = Reference;
            return ((SendSMSSoap)(this)).TestSendMessageWithReferenceAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<TestSendBulkMessageResponse> SendSMSSoap.TestSendBulkMessageAsync(TestSendBulkMessageRequest request) {
            return base.Channel.TestSendBulkMessageAsync(request);
        }
        
        public System.Threading.Tasks.Task<TestSendBulkMessageResponse> TestSendBulkMessageAsync(string AccountKey, string MessageBody, string Reference, ArrayOfString CellNumbers) {
            TestSendBulkMessageRequest inValue = new TestSendBulkMessageRequest();
            inValue.Body = new TestSendBulkMessageRequestBody();
            inValue.Body.AccountKey = AccountKey;
            inValue.Body.MessageBody = MessageBody;
            inValue.Body.Reference = Reference;
            inValue.Body.CellNumbers = CellNumbers;
            return ((SendSMSSoap)(this)).TestSendBulkMessageAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<CreateSubAccountResponse> SendSMSSoap.CreateSubAccountAsync(CreateSubAccountRequest request) {
            return base.Channel.CreateSubAccountAsync(request);
        }
        
        public System.Threading.Tasks.Task<CreateSubAccountResponse> CreateSubAccountAsync(string MasterAccountKey, string CompanyName, string ContactFirstName, string ContactLastName, string EmailAddress, string CellNumber, string Password) {
            CreateSubAccountRequest inValue = new CreateSubAccountRequest();
            inValue.Body = new CreateSubAccountRequestBody();
            inValue.Body.MasterAccountKey = MasterAccountKey;
            inValue.Body.CompanyName = CompanyName;
            inValue.Body.ContactFirstName = ContactFirstName;
            inValue.Body.ContactLastName = ContactLastName;
            inValue.Body.EmailAddress = EmailAddress;
            inValue.Body.CellNumber = CellNumber;
            inValue.Body.Password = Password;
            return ((SendSMSSoap)(this)).CreateSubAccountAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ChangeForwardUrlResponse> SendSMSSoap.ChangeForwardUrlAsync(ChangeForwardUrlRequest request) {
            return base.Channel.ChangeForwardUrlAsync(request);
        }
        
        public System.Threading.Tasks.Task<ChangeForwardUrlResponse> ChangeForwardUrlAsync(string AccountKey, string DedicatedNumber, string Url, string Method) {
            ChangeForwardUrlRequest inValue = new ChangeForwardUrlRequest();
            inValue.Body = new ChangeForwardUrlRequestBody();
            inValue.Body.AccountKey = AccountKey;
            inValue.Body.DedicatedNumber = DedicatedNumber;
            inValue.Body.Url = Url;
            inValue.Body.Method = Method;
            return ((SendSMSSoap)(this)).ChangeForwardUrlAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ApplyCreditVoucherResponse> SendSMSSoap.ApplyCreditVoucherAsync(ApplyCreditVoucherRequest request) {
            return base.Channel.ApplyCreditVoucherAsync(request);
        }
        
        public System.Threading.Tasks.Task<ApplyCreditVoucherResponse> ApplyCreditVoucherAsync(string AccountKey, string VoucherCode) {
            ApplyCreditVoucherRequest inValue = new ApplyCreditVoucherRequest();
            inValue.Body = new ApplyCreditVoucherRequestBody();
            inValue.Body.AccountKey = AccountKey;
            inValue.Body.VoucherCode = VoucherCode;
            return ((SendSMSSoap)(this)).ApplyCreditVoucherAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetIncomingMessageReportResponse> SendSMSSoap.GetIncomingMessageReportAsync(GetIncomingMessageReportRequest request) {
            return base.Channel.GetIncomingMessageReportAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetIncomingMessageReportResponse> GetIncomingMessageReportAsync(string AccountKey, System.DateTime StartDate, System.DateTime EndDate) {
            GetIncomingMessageReportRequest inValue = new GetIncomingMessageReportRequest();
            inValue.Body = new GetIncomingMessageReportRequestBody();
            inValue.Body.AccountKey = AccountKey;
            inValue.Body.StartDate = StartDate;
            inValue.Body.EndDate = EndDate;
            return ((SendSMSSoap)(this)).GetIncomingMessageReportAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetOutgoingMessageReportResponse> SendSMSSoap.GetOutgoingMessageReportAsync(GetOutgoingMessageReportRequest request) {
            return base.Channel.GetOutgoingMessageReportAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetOutgoingMessageReportResponse> GetOutgoingMessageReportAsync(string AccountKey, System.DateTime StartDate, System.DateTime EndDate) {
            GetOutgoingMessageReportRequest inValue = new GetOutgoingMessageReportRequest();
            inValue.Body = new GetOutgoingMessageReportRequestBody();
            inValue.Body.AccountKey = AccountKey;
            inValue.Body.StartDate = StartDate;
            inValue.Body.EndDate = EndDate;
            return ((SendSMSSoap)(this)).GetOutgoingMessageReportAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetAvailableNumbersResponse> SendSMSSoap.GetAvailableNumbersAsync(GetAvailableNumbersRequest request) {
            return base.Channel.GetAvailableNumbersAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetAvailableNumbersResponse> GetAvailableNumbersAsync(string AccountKey, string Country, string State) {
            GetAvailableNumbersRequest inValue = new GetAvailableNumbersRequest();
            inValue.Body = new GetAvailableNumbersRequestBody();
            inValue.Body.AccountKey = AccountKey;
            inValue.Body.Country = Country;
            inValue.Body.State = State;
            return ((SendSMSSoap)(this)).GetAvailableNumbersAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<AssignAvailableNumberResponse> SendSMSSoap.AssignAvailableNumberAsync(AssignAvailableNumberRequest request) {
            return base.Channel.AssignAvailableNumberAsync(request);
        }
        
        public System.Threading.Tasks.Task<AssignAvailableNumberResponse> AssignAvailableNumberAsync(string PayeeAccountKey, string AssignedAccountKey, string AssignedNumber, ArrayOfString AdditionalAttributes) {
            AssignAvailableNumberRequest inValue = new AssignAvailableNumberRequest();
            inValue.Body = new AssignAvailableNumberRequestBody();
            inValue.Body.PayeeAccountKey = PayeeAccountKey;
            inValue.Body.AssignedAccountKey = AssignedAccountKey;
            inValue.Body.AssignedNumber = AssignedNumber;
            inValue.Body.AdditionalAttributes = AdditionalAttributes;
            return ((SendSMSSoap)(this)).AssignAvailableNumberAsync(inValue);
        }
        
        public virtual System.Threading.Tasks.Task OpenAsync() {
            System.ServiceModel.ICommunicationObject communicationObject = this;
            return System.Threading.Tasks.Task.Factory.FromAsync(communicationObject.BeginOpen(null, null), new System.Action<System.IAsyncResult>(communicationObject.EndOpen));
        }
        
        public virtual System.Threading.Tasks.Task CloseAsync() {
            System.ServiceModel.ICommunicationObject communicationObject = this;
            return System.Threading.Tasks.Task.Factory.FromAsync(communicationObject.BeginClose(null, null), new System.Action<System.IAsyncResult>(communicationObject.EndClose));
        }
        
        private static System.ServiceModel.Channels.Binding GetBindingForEndpoint(EndpointConfiguration endpointConfiguration) {
            if ((endpointConfiguration == EndpointConfiguration.SendSMSSoap)) {
                System.ServiceModel.BasicHttpBinding result = new System.ServiceModel.BasicHttpBinding(System.ServiceModel.BasicHttpSecurityMode.Transport);
                result.MaxBufferSize = int.MaxValue;
                result.ReaderQuotas = System.Xml.XmlDictionaryReaderQuotas.Max;
                result.MaxReceivedMessageSize = int.MaxValue;
                result.AllowCookies = true;
                return result;
            }
            if ((endpointConfiguration == EndpointConfiguration.SendSMSSoap12)) {
                System.ServiceModel.Channels.CustomBinding result = new System.ServiceModel.Channels.CustomBinding();
                System.ServiceModel.Channels.TextMessageEncodingBindingElement textBindingElement = new System.ServiceModel.Channels.TextMessageEncodingBindingElement();
                textBindingElement.MessageVersion = System.ServiceModel.Channels.MessageVersion.CreateVersion(System.ServiceModel.EnvelopeVersion.Soap12, System.ServiceModel.Channels.AddressingVersion.None);
                result.Elements.Add(textBindingElement);
                System.ServiceModel.Channels.HttpTransportBindingElement httpBindingElement = new System.ServiceModel.Channels.HttpsTransportBindingElement();
                httpBindingElement.AllowCookies = true;
                httpBindingElement.MaxBufferSize = int.MaxValue;
                httpBindingElement.MaxReceivedMessageSize = int.MaxValue;
                result.Elements.Add(httpBindingElement);
                return result;
            }
            throw new System.InvalidOperationException(string.Format("Could not find endpoint with name \'{0}\'.", endpointConfiguration));
        }
        
        private static System.ServiceModel.EndpointAddress GetEndpointAddress(EndpointConfiguration endpointConfiguration) {
            if ((endpointConfiguration == EndpointConfiguration.SendSMSSoap)) {
                return new System.ServiceModel.EndpointAddress("https://www.smsgateway.ca/sendsms.asmx");
            }
            if ((endpointConfiguration == EndpointConfiguration.SendSMSSoap12)) {
                return new System.ServiceModel.EndpointAddress("https://www.smsgateway.ca/sendsms.asmx");
            }
            throw new System.InvalidOperationException(string.Format("Could not find endpoint with name \'{0}\'.", endpointConfiguration));
        }
        
        public enum EndpointConfiguration {
            
            SendSMSSoap = 0,
            
            SendSMSSoap12 = 1,
        }
    }
}

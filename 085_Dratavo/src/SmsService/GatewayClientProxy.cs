namespace SmsService
{
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.ServiceModel;
    using System.Xml.Serialization;

    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("dotnet-svcutil", "1.0.0.1")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(IsWrapped=false)]
    public class SendMessageMultiRouteResponse
    {
        [MessageBodyMemberAttribute(Name="SendMessageMultiRouteResponse", Namespace="http://www.smsgateway.ca/sendsms.asmx", Order=0)]
        public SendMessageMultiRouteResponseBody Body;

        public SendMessageMultiRouteResponse()
        {
        }

        public SendMessageMultiRouteResponse(SendMessageMultiRouteResponseBody Body)
        {
            this.Body = Body;
        }
    }

    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("dotnet-svcutil", "1.0.0.1")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(IsWrapped=false)]
    public class SendMultiMessageWithReferenceRequest
    {
        [MessageBodyMemberAttribute(Name="SendMultiMessageWithReference", Namespace="http://www.smsgateway.ca/sendsms.asmx", Order=0)]
        public SendMultiMessageWithReferenceRequestBody Body;

        public SendMultiMessageWithReferenceRequest()
        {
        }

        public SendMultiMessageWithReferenceRequest(SendMultiMessageWithReferenceRequestBody Body)
        {
            this.Body = Body;
        }
    }

    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("dotnet-svcutil", "1.0.0.1")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(IsWrapped=false)]
    public class SendMultiMessageWithReferenceResponse
    {
        [MessageBodyMemberAttribute(Name="SendMultiMessageWithReferenceResponse", Namespace="http://www.smsgateway.ca/sendsms.asmx", Order=0)]
        public SendMultiMessageWithReferenceResponseBody Body;

        public SendMultiMessageWithReferenceResponse()
        {
        }

        public SendMultiMessageWithReferenceResponse(SendMultiMessageWithReferenceResponseBody Body)
        {
            this.Body = Body;
        }
    }

    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("dotnet-svcutil", "1.0.0.1")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(IsWrapped=false)]
    public class SendMessageWithReferenceRequest
    {
        [MessageBodyMemberAttribute(Name="SendMessageWithReference", Namespace="http://www.smsgateway.ca/sendsms.asmx", Order=0)]
        public SendMessageWithReferenceRequestBody Body;

        public SendMessageWithReferenceRequest()
        {
        }

        public SendMessageWithReferenceRequest(SendMessageWithReferenceRequestBody Body)
        {
            this.Body = Body;
        }
    }

    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("dotnet-svcutil", "1.0.0.1")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(IsWrapped=false)]
    public class SendMessageWithReferenceResponse
    {
        [MessageBodyMemberAttribute(Name="SendMessageWithReferenceResponse", Namespace="http://www.smsgateway.ca/sendsms.asmx", Order=0)]
        public SendMessageWithReferenceResponseBody Body;

        public SendMessageWithReferenceResponse()
        {
        }

        public SendMessageWithReferenceResponse(SendMessageWithReferenceResponseBody Body)
        {
            this.Body = Body;
        }
    }

    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("dotnet-svcutil", "1.0.0.1")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(IsWrapped=false)]
    public class SendUnicodeMessageRequest
    {
        [MessageBodyMemberAttribute(Name="SendUnicodeMessage", Namespace="http://www.smsgateway.ca/sendsms.asmx", Order=0)]
        public SendUnicodeMessageRequestBody Body;

        public SendUnicodeMessageRequest()
        {
        }

        public SendUnicodeMessageRequest(SendUnicodeMessageRequestBody Body)
        {
            this.Body = Body;
        }
    }

    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("dotnet-svcutil", "1.0.0.1")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(IsWrapped=false)]
    public class SendUnicodeMessageResponse
    {
        [MessageBodyMemberAttribute(Name="SendUnicodeMessageResponse", Namespace="http://www.smsgateway.ca/sendsms.asmx", Order=0)]
        public SendUnicodeMessageResponseBody Body;

        public SendUnicodeMessageResponse()
        {
        }

        public SendUnicodeMessageResponse(SendUnicodeMessageResponseBody Body)
        {
            this.Body = Body;
        }
    }

    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("dotnet-svcutil", "1.0.0.1")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(IsWrapped=false)]
    public class SendUnicodeMessageMultiRequest
    {
        [MessageBodyMemberAttribute(Name="SendUnicodeMessageMulti", Namespace="http://www.smsgateway.ca/sendsms.asmx", Order=0)]
        public SendUnicodeMessageMultiRequestBody Body;

        public SendUnicodeMessageMultiRequest()
        {
        }

        public SendUnicodeMessageMultiRequest(SendUnicodeMessageMultiRequestBody Body)
        {
            this.Body = Body;
        }
    }

    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("dotnet-svcutil", "1.0.0.1")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(IsWrapped=false)]
    public class SendUnicodeMessageMultiResponse
    {
        [MessageBodyMemberAttribute(Name="SendUnicodeMessageMultiResponse", Namespace="http://www.smsgateway.ca/sendsms.asmx", Order=0)]
        public SendUnicodeMessageMultiResponseBody Body;

        public SendUnicodeMessageMultiResponse()
        {
        }

        public SendUnicodeMessageMultiResponse(SendUnicodeMessageMultiResponseBody Body)
        {
            this.Body = Body;
        }
    }

    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("dotnet-svcutil", "1.0.0.1")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(IsWrapped=false)]
    public class SendMessageWithPriorityRequest
    {
        [MessageBodyMemberAttribute(Name="SendMessageWithPriority", Namespace="http://www.smsgateway.ca/sendsms.asmx", Order=0)]
        public SendMessageWithPriorityRequestBody Body;

        public SendMessageWithPriorityRequest()
        {
        }

        public SendMessageWithPriorityRequest(SendMessageWithPriorityRequestBody Body)
        {
            this.Body = Body;
        }
    }

    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("dotnet-svcutil", "1.0.0.1")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(IsWrapped=false)]
    public class SendMessageWithPriorityResponse
    {
        [MessageBodyMemberAttribute(Name="SendMessageWithPriorityResponse", Namespace="http://www.smsgateway.ca/sendsms.asmx", Order=0)]
        public SendMessageWithPriorityResponseBody Body;

        public SendMessageWithPriorityResponse()
        {
        }

        public SendMessageWithPriorityResponse(SendMessageWithPriorityResponseBody Body)
        {
            this.Body = Body;
        }
    }

    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("dotnet-svcutil", "1.0.0.1")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(IsWrapped=false)]
    public class SendUnicodeMessageExtendedRequest
    {
        [MessageBodyMemberAttribute(Name="SendUnicodeMessageExtended", Namespace="http://www.smsgateway.ca/sendsms.asmx", Order=0)]
        public SendUnicodeMessageExtendedRequestBody Body;

        public SendUnicodeMessageExtendedRequest()
        {
        }

        public SendUnicodeMessageExtendedRequest(SendUnicodeMessageExtendedRequestBody Body)
        {
            this.Body = Body;
        }
    }

    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("dotnet-svcutil", "1.0.0.1")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(IsWrapped=false)]
    public class SendUnicodeMessageExtendedResponse
    {
        [MessageBodyMemberAttribute(Name="SendUnicodeMessageExtendedResponse", Namespace="http://www.smsgateway.ca/sendsms.asmx", Order=0)]
        public SendUnicodeMessageExtendedResponseBody Body;

        public SendUnicodeMessageExtendedResponse()
        {
        }

        public SendUnicodeMessageExtendedResponse(SendUnicodeMessageExtendedResponseBody Body)
        {
            this.Body = Body;
        }
    }

    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("dotnet-svcutil", "1.0.0.1")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(IsWrapped=false)]
    public class SendMessageWithReferenceExtendedRequest
    {
        [MessageBodyMemberAttribute(Name="SendMessageWithReferenceExtended", Namespace="http://www.smsgateway.ca/sendsms.asmx", Order=0)]
        public SendMessageWithReferenceExtendedRequestBody Body;

        public SendMessageWithReferenceExtendedRequest()
        {
        }

        public SendMessageWithReferenceExtendedRequest(SendMessageWithReferenceExtendedRequestBody Body)
        {
            this.Body = Body;
        }
    }

    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("dotnet-svcutil", "1.0.0.1")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(IsWrapped=false)]
    public class SendMessageWithReferenceExtendedResponse
    {
        [MessageBodyMemberAttribute(Name="SendMessageWithReferenceExtendedResponse", Namespace="http://www.smsgateway.ca/sendsms.asmx", Order=0)]
        public SendMessageWithReferenceExtendedResponseBody Body;

        public SendMessageWithReferenceExtendedResponse()
        {
        }

        public SendMessageWithReferenceExtendedResponse(SendMessageWithReferenceExtendedResponseBody Body)
        {
            this.Body = Body;
        }
    }

    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("dotnet-svcutil", "1.0.0.1")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(IsWrapped=false)]
    public class SendMessageWithPriorityExtendedRequest
    {
        [MessageBodyMemberAttribute(Name="SendMessageWithPriorityExtended", Namespace="http://www.smsgateway.ca/sendsms.asmx", Order=0)]
        public SendMessageWithPriorityExtendedRequestBody Body;

        public SendMessageWithPriorityExtendedRequest()
        {
        }

        public SendMessageWithPriorityExtendedRequest(SendMessageWithPriorityExtendedRequestBody Body)
        {
            this.Body = Body;
        }
    }

    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("dotnet-svcutil", "1.0.0.1")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(IsWrapped=false)]
    public class SendMessageWithPriorityExtendedResponse
    {
        [MessageBodyMemberAttribute(Name="SendMessageWithPriorityExtendedResponse", Namespace="http://www.smsgateway.ca/sendsms.asmx", Order=0)]
        public SendMessageWithPriorityExtendedResponseBody Body;

        public SendMessageWithPriorityExtendedResponse()
        {
        }

        public SendMessageWithPriorityExtendedResponse(SendMessageWithPriorityExtendedResponseBody Body)
        {
            this.Body = Body;
        }
    }
}

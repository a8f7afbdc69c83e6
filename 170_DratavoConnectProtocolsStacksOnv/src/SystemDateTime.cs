// Written for this build: the svcutil output of the ONVIF device schema (tt:SystemDateTime) was not kept; the ONVIF
// adapter reads GetSystemDateAndTime through these types. They carry no XML namespace because the adapter strips all
// namespaces from a device response (OnvifConnection) before it deserializes the element.
namespace Dratavo.Connect.Protocols.Stacks.Onvif.Client {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    public partial class SystemDateTime {
        
        public DateTime UTCDateTime { get; set; }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    public partial class DateTime {
        
        public Time Time { get; set; }
        
        public Date Date { get; set; }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    public partial class Date {
        
        public int Year { get; set; }
        
        public int Month { get; set; }
        
        public int Day { get; set; }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    public partial class Time {
        
        public int Hour { get; set; }
        
        public int Minute { get; set; }
        
        public int Second { get; set; }
    }
}

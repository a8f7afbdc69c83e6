/*
 * Outcome of one ONVIF request: a success flag, the fault text or XML body, and the timeout and
 * protocol-error flags.
 */
using System.Xml.Linq;

namespace Dratavo.Connect.Protocols.Stacks.Onvif;

public class OnvifRequestResult
{
	public bool Success { get; set; }
	public string FaultReason { get; set; }
	public XElement ResponseBody { get; set; }
	public bool Timeout { get; set; }
	public bool ProtocolError { get; set; }
}

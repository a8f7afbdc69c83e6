/*
 * Carries an API id and an API instance id as plain data.
 */
namespace Dratavo.IoT.Protocols.Stacks.Rest
{
    public class ProtocolInfo
    {
        public string ApiId { get; set; }
        public string ApiInstanceId { get; set; }
    }
}

/*
 * Status values a response reports: none, processing, success or failure.
 */
namespace Dratavo.Connect.ProtocolDefinitions.Models
{
    public enum Response
    {
        None,
        Processing,
        Success,
        Failed
    }
}

/*
 * Describes one error by numeric type, address and description; TResult carries it in Error when a
 * result is a failure.
 */
namespace Dratavo.IoT.Simulators.Hue.Models
{
    public class ErrorContent
    {
        public ErrorContent(int errorType, string errorAddress, string errorDescription)
        {
            Type = errorType;
            Address = errorAddress;
            Description = errorDescription;
        }
        public int Type { get; set; }
        public string Address { get; set; }
        public string Description { get; set; }
    }
}

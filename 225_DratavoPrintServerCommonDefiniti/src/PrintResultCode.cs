/*
 * Lists the print outcomes used by the response and alert payloads; their underlying values are 0,
 * 1 and 2 in declaration order.
 */
namespace Dratavo.PrintServer.Common.Definitions;

public enum PrintResultCode
{
    Success, PrinterConnected, Error
}

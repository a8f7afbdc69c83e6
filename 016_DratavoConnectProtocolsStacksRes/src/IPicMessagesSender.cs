/*
 * Declares the two PIC calls, search and discovery, each taking an InputNG and a RestAPI
 * definition and returning an InputNG asynchronously.
 */
using Dratavo.Connect.Protocols.Stacks.Base.ParserObjects;
using Dratavo.Connect.Protocols.Stacks.Rest.Configurations;
using Dratavo.Connect.Protocols.Stacks.Rest.Utilities;
using System.Threading.Tasks;

namespace Dratavo.Connect.Protocols.Stacks.Rest;

/// <summary>
/// Abstraction for periodically sending discovery requests to PIC API.
/// </summary>
public interface IPicMessagesSender
{
    Task<InputNG> SendPicDevicesSearchMessageAsync(
        InputNG input,
        RestAPI apiDefinition);

    Task<InputNG> SendPicDevicesDiscoveryMessageAsync(
        InputNG input,
        RestAPI apiDefinition);
}

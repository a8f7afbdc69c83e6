namespace Dratavo.Connect.Common.ResourceManagement;

/// <summary>
/// Resources a message holds while it is processed; disposing releases them.
/// </summary>
public interface IConsumedResources : IDisposable
{
}

namespace Dratavo.CloudLink.Agent
{
    using Unity;

    /// <summary>
    /// Holds the agent's one Unity container; the Web API host resolves from a child of it.
    /// </summary>
    public static class UnityContainerManager
    {
        public static IUnityContainer UnityContainer { get; } = new UnityContainer();
    }
}

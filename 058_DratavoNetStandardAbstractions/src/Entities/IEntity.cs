namespace Dratavo.NetStandard.Abstractions.Entities
{
    /// <summary>
    /// An identifier paired with its stored data.
    /// </summary>
    public interface IEntity<out TIdentifier, out TData>
    {
        TIdentifier Identifier { get; }

        TData Data { get; }
    }

    /// <summary>
    /// An entity whose identifier is a string.
    /// </summary>
    public interface IEntity<out TData> : IEntity<string, TData>
    {
    }
}

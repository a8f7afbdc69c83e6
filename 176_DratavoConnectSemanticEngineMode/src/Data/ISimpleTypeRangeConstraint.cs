namespace Dratavo.Connect.SemanticEngine.Models.Data
{
    /// <summary>
    /// Bounds are held as strings. Consumers parse them as numbers.
    /// </summary>
    public interface ISimpleTypeRangeConstraint : ISimpleTypeConstraint
    {
        /// <summary>
        ///     Min value of the range
        /// </summary>
        string MinValue { get; }

        /// <summary>
        ///     max value of the range
        /// </summary>
        string MaxValue { get; }
    }
}

namespace Dratavo.Connect.SemanticEngine.Models.Data
{
    /// <summary>
    /// A property as seen by one entity.
    /// </summary>
    public interface ISemanticEntityProperty
    {
        /// <summary>
        ///     Gets the base property.
        /// </summary>
        ISemanticProperty Property { get; }


        /// <summary>
        /// True when this property feeds any of the entity's property converters.
        /// </summary>
        bool HasToInheritedConversion { get; }
    }
}

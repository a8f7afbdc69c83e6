namespace Dratavo.Connect.SemanticEngine.Models.Data
{
    /// <summary>
    /// Summary of a datatype, which is defined in a device definition file.
    /// </summary>
    public interface IDictionaryDataType : IDataType
    {
        /// <summary>
        /// Datatype of key
        /// </summary>
        IDataType KeyDataType { get; }

        /// <summary>
        /// Datatype of value
        /// </summary>
        IDataType ValueDataType { get; }
    }
}

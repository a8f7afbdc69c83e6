namespace Dratavo.Connect.SemanticEngine.Models.Data
{
    /// <summary>
    /// Summary of a datatype, which is defined in a device definition file.
    /// </summary>
    public interface IArrayDataType : IDataType
    {

        /// <summary>
        /// The data type contained in the arry.
        /// </summary>
        IDataType DataType { get; }
    }
}

namespace Dratavo.Connect.Protocols.Stacks.Rest.Utilities
{
    public enum WhrInterpreterValueType
    {
        /// <summary>
        /// JsonPath is 0, so an unset type reads as a path.
        /// </summary>
        JsonPath,               // Value represents JSON Path
        ConstantValue           // Value represents string constant value
    }
}

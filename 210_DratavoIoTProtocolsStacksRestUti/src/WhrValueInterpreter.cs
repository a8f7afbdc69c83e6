/*
 * Tells how one webhook field gets its value: WhrInterpreterType marks InterpreterValue as a
 * JSONPath into the body or a literal. The JsonPath and ConstantValue factories build each kind,
 * and the init-only properties cannot be changed after construction.
 */
namespace Dratavo.IoT.Protocols.Stacks.Rest.Utilities;

public enum WhrInterpreterValueType
{
    JsonPath,
    ConstantValue
}

public class WhrValueInterpreter
{
    private WhrValueInterpreter() { }

    public WhrValueInterpreter(WhrInterpreterValueType whrInterpreterValueType, string interpreterValue)
    {
        WhrInterpreterType = whrInterpreterValueType;
        InterpreterValue = interpreterValue;
    }
    
    public WhrInterpreterValueType WhrInterpreterType { get; init; }
    public string InterpreterValue { get; init; }
    public static WhrValueInterpreter JsonPath(string path) => new(WhrInterpreterValueType.JsonPath, path);
    public static WhrValueInterpreter ConstantValue(string value) => new(WhrInterpreterValueType.ConstantValue, value);
}

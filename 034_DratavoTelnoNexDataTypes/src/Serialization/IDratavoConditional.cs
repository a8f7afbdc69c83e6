namespace Dratavo.TelnoNex.DataTypes.Serialization
{
    /// <summary>
    /// Condition named by DratavoCustomSerializerAttribute.ConditionalType: the member is written
    /// and read only when When returns true for its value.
    /// </summary>
    public interface IDratavoConditional<T>
    {
        bool When(T value);
    }
}

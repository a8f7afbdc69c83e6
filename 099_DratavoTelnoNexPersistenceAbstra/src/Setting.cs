/*
 * An immutable name-value pair. Both parts must be non-blank, so a stored setting never has a
 * blank value.
 */
namespace Dratavo.TelnoNex.Persistence.Abstractions
{
    public sealed class Setting
    {
        public string Name { get; }

        public string Value { get; }

        public Setting(string name, string value)
        {
            Name = !string.IsNullOrWhiteSpace(name) ? name : throw new System.ArgumentException(nameof(name));
            Value = !string.IsNullOrWhiteSpace(value) ? value : throw new System.ArgumentException(nameof(value));
        }
    }
}

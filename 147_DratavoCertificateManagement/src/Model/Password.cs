using Dratavo.CloudLink.Common;

namespace Dratavo.CertificateManagement.Model;

/// <summary>
/// Password value kept in memory and exposed in protected form for storage.
/// </summary>
public class Password
{
    /// <summary>
    /// Holds the plain value; only EncryptedValue exposes the protected form.
    /// </summary>
    string _value;

    /// <summary>
    /// Indicates whether the password has been set.
    /// </summary>
    public bool HasValue
    {
        // An empty string still counts as set; only null does not.
        get { return _value != null; }
    }

    /// <summary>
    /// Protected version of the password
    /// </summary>
    public string? EncryptedValue
    {
        get { return _value?.ToUnreadableString(); }
        // Null is passed through in both directions, so an unset password stays unset after a
        // storage round trip.
        set { _value = value == null ? null : value.FromUnreadableString(); }
    }

    #region Type Conversion

    /// <summary>
    /// Implicitly converts a string value into the password.
    /// </summary>
    /// <param name="value">String representation of the password.</param>
    /// <returns>Password type string for the specified value.</returns>
    public static implicit operator Password(string value)
    {
        // Every string converts, including null, which produces a Password with HasValue false.
        return new Password { _value = value };
    }

    /// <summary>
    /// Implicitly converts a password value into a string representation.
    /// </summary>
    /// <param name="value">Password to be converted.</param>
    /// <returns>String value if nothing else applies.</returns>
    public static implicit operator string(Password value)
    {
        if (value == null)
        {
            return null;
        }
        return value._value;
    }

    /// <summary>
    /// Returns a string value of the password (the decrypted version)
    /// </summary>
    public override string ToString()
    {
        return _value;
    }

    /// <summary>
    /// Compares this object with the specified object.
    /// </summary>
    /// <param name="obj">The object to compare this object with.</param>
    /// <returns>True is the compared objects are equal, false otherwise.</returns>
    /// <remarks>
    /// The compared object is equal if it is a string or a password whose value matches the value of this object.
    /// </remarks>
    public override bool Equals(object obj)
    {
        // A plain string with the same text counts as equal, but the reverse comparison from the
        // string side returns false.
        return (obj is string || obj is Password) && obj.ToString() == _value;
    }

    /// <summary>
    /// Serves as a hash function for a particular type.
    /// </summary>
    /// <returns>
    /// A hash code for the current <see cref="T:System.Object"/>.
    /// </returns>
    public override int GetHashCode()
    {
        return _value?.GetHashCode() ?? 0;
    }

    #endregion
}

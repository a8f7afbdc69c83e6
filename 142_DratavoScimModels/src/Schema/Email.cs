namespace Dratavo.Scim.Models.Schema
{
    /// <summary>
    /// Email Attribute.
    /// </summary>
    public class Email  : MultiValuedAttribute
    {
    }
}

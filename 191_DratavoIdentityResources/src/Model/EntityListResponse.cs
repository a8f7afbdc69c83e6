namespace Dratavo.Identity.Resources.Model
{
    /// <summary>
    /// A page of migration records; no caller reads its fields.
    /// </summary>
    public class EntityListResponse<T>
    {
    }
}

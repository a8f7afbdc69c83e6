namespace Dratavo.HelpDesk.Framework.AccessControl.Providers
{
    /// <summary>
    /// Finds the resource an access rule is checked against.
    /// </summary>
    public interface IAccessControlResourceProvider<T>
    {
        /// <summary>
        /// Whether <see cref="GetExtendedResource"/> gives a resource worth a second check.
        /// </summary>
        bool HasExtendedData { get; set; }

        T GetResource(string id);

        T GetExtendedResource(T entity);
    }
}

namespace Dratavo.HelpDesk.Framework.AccessControl.Providers
{
    /// <summary>
    /// For resources whose rules do not depend on the resource (settings): no resource is looked up.
    /// </summary>
    public class DummyAccessControlResourceProvider<T> : IAccessControlResourceProvider<T>
    {
        public bool HasExtendedData { get; set; }

        public T GetResource(string id)
        {
            return default(T);
        }

        public T GetExtendedResource(T entity)
        {
            return entity;
        }
    }
}

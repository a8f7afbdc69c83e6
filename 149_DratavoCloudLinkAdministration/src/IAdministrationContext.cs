namespace Dratavo.CloudLink.Administration
{
    /// <summary>
    /// Resolves the administration services; see <see cref="AdministrationContextExtensions"/>.
    /// </summary>
    public interface IAdministrationContext
    {
        T GetInstance<T>();
    }
}

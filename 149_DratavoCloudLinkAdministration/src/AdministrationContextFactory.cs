/*
 * Each call builds a new container, so singletons are shared only within one returned context.
 */
namespace Dratavo.CloudLink.Administration
{
    public static class AdministrationContextFactory
    {
        public static IAdministrationContext Create()
        {
            return new UnityContext(AdministrationContainer.Create());
        }
    }
}

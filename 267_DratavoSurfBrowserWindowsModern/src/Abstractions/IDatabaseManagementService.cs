namespace Dratavo.SurfBrowser.WindowsModern.Abstractions
{
    /// <summary>
    /// Creates, migrates or resets the profile database.
    /// </summary>
    public interface IDatabaseManagementService
    {
        void InitializeDataBase();

        void AddSurfVersionInDb();
    }
}

namespace Dratavo.HelpDesk.Service.Contracts.Properties
{
    using System.Resources;

    /// <summary>
    /// Strings of Resources.resx, looked up by the security checks and the validation attributes of the models.
    /// </summary>
    public class Resources
    {
        /// <summary>
        /// The field is filled on first use without a lock. Concurrent first calls may each build a
        /// manager, and the last assignment stays.
        /// </summary>
        private static ResourceManager _resourceManager;

        /// <summary>
        /// The base name must match the embedded resource name, or every lookup below fails.
        /// </summary>
        public static ResourceManager ResourceManager =>
            _resourceManager ?? (_resourceManager = new ResourceManager("Dratavo.HelpDesk.Service.Contracts.Properties.Resources", typeof(Resources).Assembly));

        /// <summary>
        /// GetString uses the current UI culture and returns null for a key it cannot find.
        /// </summary>
        public static string Error_InvalidUrl => ResourceManager.GetString("Error_InvalidUrl");

        public static string Error_CannotViewTicket => ResourceManager.GetString("Error_CannotViewTicket");

        public static string Error_CannotEditTicket => ResourceManager.GetString("Error_CannotEditTicket");

        public static string Error_CannotCreateTicket => ResourceManager.GetString("Error_CannotCreateTicket");

        public static string Error_CannotDeleteTicket => ResourceManager.GetString("Error_CannotDeleteTicket");
    }
}

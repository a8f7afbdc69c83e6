namespace Dratavo.HelpDesk.Service.Search.RestApi.Properties
{
    using System.Resources;

    /// <summary>
    /// Strings of Resources.resx: the column captions of the ticket CSV.
    /// </summary>
    public class Resources
    {
        /// <summary>
        /// The field is filled on first use without a lock. Concurrent first calls may each build a
        /// manager, and the last assignment stays.
        /// </summary>
        private static ResourceManager _resourceManager;

        /// <summary>
        /// The base name must match the embedded resource name, or every caption below is missing.
        /// </summary>
        public static ResourceManager ResourceManager =>
            _resourceManager ?? (_resourceManager = new ResourceManager("Dratavo.HelpDesk.Service.Search.RestApi.Properties.Resources", typeof(Resources).Assembly));

        /// <summary>
        /// GetString uses the current UI culture, so the captions follow the caller's language. A
        /// missing key gives null.
        /// </summary>
        public static string Caption_TicketId => ResourceManager.GetString("Caption_TicketId");

        public static string Caption_Title => ResourceManager.GetString("Caption_Title");

        public static string Caption_Status => ResourceManager.GetString("Caption_Status");

        public static string Caption_Priority => ResourceManager.GetString("Caption_Priority");

        /// <summary>
        /// ReporterName, Assignee, ResolutionUser and the two tag captions have no TicketModel
        /// member of the same name. Their values come from outside the ticket model.
        /// </summary>
        public static string Caption_ReporterName => ResourceManager.GetString("Caption_ReporterName");

        public static string Caption_Assignee => ResourceManager.GetString("Caption_Assignee");

        public static string Caption_CreationDate => ResourceManager.GetString("Caption_CreationDate");

        public static string Caption_UpdateDate => ResourceManager.GetString("Caption_UpdateDate");

        public static string Caption_ResolutionTargetDate => ResourceManager.GetString("Caption_ResolutionTargetDate");

        public static string Caption_ResolutionDate => ResourceManager.GetString("Caption_ResolutionDate");

        public static string Caption_ResolutionUser => ResourceManager.GetString("Caption_ResolutionUser");

        public static string Caption_SystemTags => ResourceManager.GetString("Caption_SystemTags");

        public static string Caption_UserTags => ResourceManager.GetString("Caption_UserTags");
    }
}

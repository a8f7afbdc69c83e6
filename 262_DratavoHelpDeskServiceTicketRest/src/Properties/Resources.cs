namespace Dratavo.HelpDesk.Service.Ticket.RestApi.Properties
{
    using System.Resources;

    /// <summary>
    /// Strings of Resources.resx: the error messages of the ticket, tag and association checks.
    /// </summary>
    public class Resources
    {
        /// <summary>
        /// Created on first use of ResourceManager and then reused for the life of the process.
        /// Every string property below reads through it.
        /// </summary>
        private static ResourceManager _resourceManager;

        /// <summary>
        /// The base name must match the manifest name of the embedded Resources.resx. If it does
        /// not, every GetString call below throws MissingManifestResourceException.
        /// </summary>
        public static ResourceManager ResourceManager =>
            _resourceManager ?? (_resourceManager = new ResourceManager("Dratavo.HelpDesk.Service.Ticket.RestApi.Properties.Resources", typeof(Resources).Assembly));

        /// <summary>
        /// Each property looks its key up on every read, in the current UI culture, and falls back
        /// to the neutral resources. A key absent from the resources yields null rather than an
        /// exception. The keys are literal strings, so renaming a property leaves its .resx entry
        /// unchanged; change both together.
        /// </summary>
        public static string Error_AssociationChanged => ResourceManager.GetString("Error_AssociationChanged");

        public static string Error_AssociationSelf => ResourceManager.GetString("Error_AssociationSelf");

        public static string Error_AssociationWithNoTicket => ResourceManager.GetString("Error_AssociationWithNoTicket");

        public static string Error_DuplicateTag => ResourceManager.GetString("Error_DuplicateTag");

        public static string Error_DuplicateTagTitle => ResourceManager.GetString("Error_DuplicateTagTitle");

        public static string Error_Forbidden => ResourceManager.GetString("Error_Forbidden");

        public static string Error_InvalidStatusChangeDraft => ResourceManager.GetString("Error_InvalidStatusChangeDraft");

        public static string Error_InvalidTag => ResourceManager.GetString("Error_InvalidTag");

        public static string Error_InvalidTagGroup => ResourceManager.GetString("Error_InvalidTagGroup");

        public static string Error_MandatoryNote_Message => ResourceManager.GetString("Error_MandatoryNote_Message");

        public static string Error_MissingAssociationTicket => ResourceManager.GetString("Error_MissingAssociationTicket");

        public static string Error_MissingTagTitle => ResourceManager.GetString("Error_MissingTagTitle");

        public static string Error_PreDefinedTagRequired => ResourceManager.GetString("Error_PreDefinedTagRequired");

        public static string Error_ServiceTargetsCannotBeNegative => ResourceManager.GetString("Error_ServiceTargetsCannotBeNegative");

        public static string Error_ServiceTargetsTooLarge => ResourceManager.GetString("Error_ServiceTargetsTooLarge");

        public static string Error_TagAlreadyExists => ResourceManager.GetString("Error_TagAlreadyExists");

        public static string Error_TagGroupAlreadyExists => ResourceManager.GetString("Error_TagGroupAlreadyExists");

        public static string Error_TagGroupContainsTags => ResourceManager.GetString("Error_TagGroupContainsTags");

        public static string Error_TagGroupLength => ResourceManager.GetString("Error_TagGroupLength");

        public static string Error_TagGroupNotFound => ResourceManager.GetString("Error_TagGroupNotFound");

        public static string Error_TagLength => ResourceManager.GetString("Error_TagLength");

        public static string Error_TagNotFound => ResourceManager.GetString("Error_TagNotFound");

        public static string Error_TicketAssociationNotFound => ResourceManager.GetString("Error_TicketAssociationNotFound");

        public static string Error_TicketNotFound => ResourceManager.GetString("Error_TicketNotFound");

        public static string Error_UpdateInvalidSLATime => ResourceManager.GetString("Error_UpdateInvalidSLATime");

        public static string Error_UpdateNoSLAConfigured => ResourceManager.GetString("Error_UpdateNoSLAConfigured");

        public static string Error_UpdatePriorityNotSet => ResourceManager.GetString("Error_UpdatePriorityNotSet");

        public static string Error_UpdateReportedMethodInvalid => ResourceManager.GetString("Error_UpdateReportedMethodInvalid");

        public static string Error_UpdateReporterInvalid => ResourceManager.GetString("Error_UpdateReporterInvalid");

        public static string Error_UpdateStatusInvalid => ResourceManager.GetString("Error_UpdateStatusInvalid");

        public static string Error_UpdateTitleInvalid => ResourceManager.GetString("Error_UpdateTitleInvalid");

        public static string Error_UserDefinedTagDisabled => ResourceManager.GetString("Error_UserDefinedTagDisabled");
    }
}

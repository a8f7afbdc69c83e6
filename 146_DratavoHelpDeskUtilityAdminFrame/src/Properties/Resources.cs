// Written from its callers (the strongly typed resource class of the utility is absent from the corpus); public, as
// the DataAnnotations on the pages look their messages up through it.
namespace Dratavo.HelpDesk.Utility.Admin.Framework.Properties
{
    using System.Globalization;
    using System.Resources;

    public class Resources
    {
        private static readonly ResourceManager ResourceManager = new ResourceManager("Dratavo.HelpDesk.Utility.Admin.Framework.Properties.Resources", typeof(Resources).Assembly);

        public static CultureInfo Culture { get; set; }

        public static string Certificate_Binding_Error_Invalid_Port_Number => ResourceManager.GetString("Certificate_Binding_Error_Invalid_Port_Number", Culture);

        public static string Certificate_Conflict_Prompt => ResourceManager.GetString("Certificate_Conflict_Prompt", Culture);

        public static string Certificate_Conflict_Warning => ResourceManager.GetString("Certificate_Conflict_Warning", Culture);

        public static string Certificate_Import_Errors_Message => ResourceManager.GetString("Certificate_Import_Errors_Message", Culture);

        public static string Certificate_Import_Warnings_Message => ResourceManager.GetString("Certificate_Import_Warnings_Message", Culture);

        public static string Certificate_Name_Empty => ResourceManager.GetString("Certificate_Name_Empty", Culture);

        public static string Certificate_Not_Found => ResourceManager.GetString("Certificate_Not_Found", Culture);

        public static string Certificate_Same_Port_As_MC => ResourceManager.GetString("Certificate_Same_Port_As_MC", Culture);

        public static string CertificateFileTypePersonalInformation => ResourceManager.GetString("CertificateFileTypePersonalInformation", Culture);

        public static string CertificateSelectWindowDescription => ResourceManager.GetString("CertificateSelectWindowDescription", Culture);

        public static string CertificateSelectWindowTitle => ResourceManager.GetString("CertificateSelectWindowTitle", Culture);

        public static string Error => ResourceManager.GetString("Error", Culture);

        public static string Error_Bound_Certifcate_Issues => ResourceManager.GetString("Error_Bound_Certifcate_Issues", Culture);

        public static string Error_Certificate_Expired => ResourceManager.GetString("Error_Certificate_Expired", Culture);

        public static string Error_Certificate_Not_Before => ResourceManager.GetString("Error_Certificate_Not_Before", Culture);

        public static string Error_Certificate_Not_Valid => ResourceManager.GetString("Error_Certificate_Not_Valid", Culture);

        public static string Error_HealthCheck_Failed_Rest_Service => ResourceManager.GetString("Error_HealthCheck_Failed_Rest_Service", Culture);

        public static string Error_HealthCheck_RestApi_Not_Found => ResourceManager.GetString("Error_HealthCheck_RestApi_Not_Found", Culture);

        public static string Errors_Caption => ResourceManager.GetString("Errors_Caption", Culture);

        public static string Invalid_Port_Message => ResourceManager.GetString("Invalid_Port_Message", Culture);

        public static string Prompt_Ports_No_Certificate_Bound => ResourceManager.GetString("Prompt_Ports_No_Certificate_Bound", Culture);

        public static string Warning => ResourceManager.GetString("Warning", Culture);

        public static string Warning_Certificate_Chain => ResourceManager.GetString("Warning_Certificate_Chain", Culture);

        public static string Warning_Certificate_Name_Mismatch => ResourceManager.GetString("Warning_Certificate_Name_Mismatch", Culture);

        public static string Warnings_Caption => ResourceManager.GetString("Warnings_Caption", Culture);
    }
}

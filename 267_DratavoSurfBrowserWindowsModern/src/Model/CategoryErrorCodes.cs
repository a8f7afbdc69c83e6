/*
 * Names category error codes as fixed integer values.
 */
namespace Dratavo.SurfBrowser.WindowsModern.Model
{
    public enum CategoryErrorCodes
    {
        /// <summary>
        /// None is -1, so zero stays MissingParam.
        /// </summary>
        None = -1,
        MissingParam = 0,
        InfoValid = 1,
        ServiceUnavailable = 2,
        OrganisationDisabled = 3
    }
}

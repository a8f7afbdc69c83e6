/*
 * Notification alert identifiers, mostly success and failure pairs for installations, certificate
 * downloads and file downloads. BulkDeviceCommandResponse is the only member not in upper snake
 * case, so its text form differs in style from the rest.
 */
namespace Dratavo.Connect.Simulators.GenericThermal.Models.Alerts;

public enum NotificationAlertID
{
    INSTALLATION_UPDATE,
    INSTALLATION_SUCCESS,
    GENERIC_NOTIFICATION,
    DEVICE_DISCOVERED,
    FIRMWARE_INSTALLATION_SUCCESS,
    FIRMWARE_INSTALLATION_FAILURE,
    CERTIFICATE_INSTALLATION_SUCCESS,
    CERTIFICATE_INSTALLATION_FAILURE,
    DEVICE_NOT_AVAILABLE,
    NEW_DEVICE_FOUND,
    FILE_DOWNLOAD_SUCCESS,
    FILE_DOWNLOAD_FAILURE,
    ROOT_CERTIFICATE_DOWNLOAD_SUCCESS,
    ROOT_CERTIFICATE_DOWNLOAD_FAILURE,
    CLIENT_CERTIFICATE_DOWNLOAD_SUCCESS,
    CLIENT_CERTIFICATE_DOWNLOAD_FAILURE,
    BulkDeviceCommandResponse,
}

/*
 * Enumerations for alerts: an event type, plus separate identifier sets for notification alerts
 * and error alerts. Members have no explicit values, so they are numbered from 0 in declared
 * order. Inserting a member therefore shifts the numeric value of every later one.
 */
using Newtonsoft.Json.Linq;

namespace Dratavo.IoT.Simulators.GenericThermal.Models.Alerts;

public enum EventType
{
    NOTIFICATION_ALERT, ERROR_ALERT, NOTIFICATION, ERROR
}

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
    BulkDeviceCommandResponse

}

public enum ErrorAlertID
{
    BATTERY_LOW, BATTERY_LOW_CLEAR
}

/*
 * Fifteen error codes with implicit values 0 to 14 in declaration order, so inserting or
 * reordering members changes the number of every later code.
 */
namespace Dratavo.IoT.Simulators.Common.Telrivia.DTO;

/// <summary>
/// Error codes.
/// </summary>
public enum ErrorId
{
    DISCOVER_DEVICES_ERROR,
    DEVICE_STATE_ERROR,
    REBOOT_ERROR,
    FACTORY_RESET_ERROR,
    INSTALL_UPDATE_ERROR,
    SEARCH_DEVICES_ERROR,
    SHUTDOWN_ERROR,
    PRINT_TEST_PAGE_ERROR,
    UPDATE_SETTINGS_ERROR,
    CERTIFICATE_UPDATE_ERROR,
    CHANNEL_ERROR,
    EVENT_DELIVERY_ERROR,
    UNAUTHORIZED_ERROR,
    FILE_NOT_FOUND_ERROR,
    INTERNAL_SERVER_ERROR
}

/*
 * Labels an AI chat license as trial (0) or subscription (1).
 */
namespace Dratavo.TelnoNex.DraveNia.ActivationService;

public enum AiChatLicenseType
{
    Trial = 0,
    Subscription = 1
}

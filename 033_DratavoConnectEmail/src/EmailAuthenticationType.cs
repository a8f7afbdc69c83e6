/*
 * Chooses how EmailSender authenticates to the SMTP server after connecting.
 */
namespace Dratavo.Connect.Email;

public enum EmailAuthenticationType
{
    None,
    Basic,
    Office365,
    GoogleModern
}

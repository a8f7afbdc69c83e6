/*
 * Identity provider a user signs in through; Local is the zero default.
 */
namespace Dratavo.IoT.Common;

public enum IDPSource
{
	Local = 0,
	DRATAVO_Identity = 1,
	Saml = 2,
	Ldap = 3,
}

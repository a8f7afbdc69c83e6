/*
 * Provides one shared TimeSpan of about a year, computed when the class initializes.
 */
using System;

namespace Dratavo.Connect.Common.Certificate;

public class CertificatesConstants
{
	public static readonly TimeSpan RootCertMinAllowedRestOfExpirationTime = DateTime.UtcNow.AddYears(1) - DateTime.UtcNow;

}

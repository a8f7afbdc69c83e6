namespace Dratavo.Connect.Common.Certificate.Validation;

/// <summary>
/// None is the default, so an unset warning means no warning.
/// </summary>
public enum CertificateValidationWarning
{
	None,

	/// <summary>
	/// The certificate key strength is insufficient for the configured requirement.
	/// </summary>
	KeyStrengthInsufficient
}

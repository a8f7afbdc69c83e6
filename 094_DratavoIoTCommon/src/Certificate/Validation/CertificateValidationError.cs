/*
 * Result codes for certificate import, validation and export; NoError is zero, so a default value
 * reads as success.
 */
namespace Dratavo.IoT.Common.Certificate.Validation;

public enum CertificateValidationError
{
	NoError = 0,
	IncorrectCertificateImportMode = 1,
	FilePathNotSpecified = 2,
	FileNotFound = 3,
	PrivateKeyMissing = 4,
	PrivateKeyNotPasswordProtected = 5,
	CantVerifyX509CertificateChain = 6,
	CryptographicException = 7,
	UnknownException = 8,
	ExportInvalidFilePath = 9,
	ExportPasswordIsMissing = 10,
	NotYetValid = 11,
	Expired = 12,
	LacksBasicConstraintForCertificateSigning = 13,
	ExpiresLessThanAllowedAge = 14,
	ThumbprintNotFoundInStore = 15,
}

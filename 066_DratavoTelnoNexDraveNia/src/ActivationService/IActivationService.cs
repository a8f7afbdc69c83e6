/*
 * Declares the WCF activation contract, whose operations take McInstallationData and return
 * License, Check4UpdateInfo or SignedData objects with ServerError as the typed fault. It also
 * defines the license key type and license state enums used in these messages.
 */
using System.Runtime.Serialization;
using System.ServiceModel;

namespace Dratavo.TelnoNex.DraveNia.ActivationService
{
	[ServiceContract]
	public interface IActivationService
	{
		[OperationContract]
		[FaultContract(typeof(ServerError))]
		License GetLicense(McInstallationData installationData);

		[OperationContract]
		[FaultContract(typeof(ServerError))]
		Check4UpdateInfo CheckForLicenseUpdate(McInstallationData installationData);

		[OperationContract]
		[FaultContract(typeof(ServerError))]
		License ReportLicenseKeyFailure(McInstallationData installationData, LicenseKeyFailureInfo failureInfo);

		[OperationContract]
		[FaultContract(typeof(ServerError))]
		SignedData ReportLicenseKeyIssue(McInstallationData installationData, LicenseKeyFailureInfo failureInfo);

		[OperationContract]
		[FaultContract(typeof(ServerError))]
		SignedData GetLicenseData(McInstallationData installationData);

		[OperationContract]
		[FaultContract(typeof(ServerError))]
		SignedData CheckForLicenseUpdateData(McInstallationData installationData);

		/// <summary>
		/// Unlike the other operations, CheckLicense takes only a LicenseInfo and declares no
		/// ServerError fault contract.
		/// </summary>
		[OperationContract]
		[System.Obsolete("Unsafe implementation, please use it for internal requests only.")]
		LicenseCheckResult CheckLicense(LicenseInfo licenseInfo);
	}

	[DataContract]
	public enum LicenseKeyType
	{
		[EnumMember]
		SamsungElm = 0
	}

	[DataContract]
	public enum LicenseState
	{
		/// <summary>
		/// Valid is 0, so an unset LicenseState, such as one in a new LicenseCheckResult, reads as
		/// Valid.
		/// </summary>
		[EnumMember]
		Valid = 0,

		[EnumMember]
		Blocked,

		[EnumMember]
		Expired
	}
}

/*
 * Enumerations for messaging outcomes: the data-contract states a publish call can report, ranging
 * from success through validation and limit failures, and a plain list of delivery problem types.
 */
using System.Runtime.Serialization;

namespace Dratavo.TelnoNex.DraveNia.MessagingService
{
	/// <summary>
	/// Each state is serialized by its member name, so renaming one, spelling included, changes
	/// what clients receive.
	/// </summary>
	[DataContract]
	public enum PublishMessagesState
	{
		[EnumMember]
		Success,

		[EnumMember]
		InternalServerError,

		[EnumMember]
		EmptyInstallationId,

		[EnumMember]
		WrongInstallationId,

		[EnumMember]
		EmptyRegistrationCode,

		[EnumMember]
		InvalidRegistrationCode,

		[EnumMember]
		ProductNotFound,

		[EnumMember]
		TooEarlyToDeliver,

		[EnumMember]
		ServiceGraceExpired,

		[EnumMember]
		BannedRegCode,

		[EnumMember]
		TrialProductExpired,

		[EnumMember]
		ListOfDeviceIdentifiersEmpty,

		[EnumMember]
		EmptyMessage,

		[EnumMember]
		UnkwownServiceIdentifier,

		[EnumMember]
		EmptyDeviceIdentifier,

		[EnumMember]
		DeviceIdentifierAndServiceTypeNotCorrelated,

		[EnumMember]
		EmptyMessageBody,

		[EnumMember]
		UnsupportedMessageType,

		[EnumMember]
		SavingRequestDetailsError,

		[EnumMember]
		SmsLimitReached,

		[EnumMember]
		ApnsLimitReached,

		[EnumMember]
		C2DmLimitReached,

		/// <summary>
		/// Declared after every other state, so it has the highest number.
		/// </summary>
		[EnumMember]
		Last
	}

    /// <summary>
    /// Not a data contract; its members take their numbers from declaration order, with Invalid as
    /// zero.
    /// </summary>
    public enum ProblemType
    {
        Invalid,
        PlatformNotSupported,
        ApnsDisabled,
        C2DmAuthFailed,
        C2DmGoogleServiceIsUnavailable,
        C2DmWrongRegistrationId,
        SmsServiceNotAvailable,
        Other,
        Ok,
        SmsAuthFailed,
        WrongData,
        C2DmOther,
        ApnsNotAvailable,
        C2DmGoogleNewTokenAuth,
        RetryLater
    }
}

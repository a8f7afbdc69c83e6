using System.Runtime.Serialization;

namespace Dratavo.TelnoNex.DraveNia
{
	/// <summary>
	/// Represents error codes.
	/// </summary>
	[DataContract]
	public enum ErrorCode
	{
		#region Common

		/// <summary>
		/// Wasn't set
		/// </summary>
		[EnumMember]
		Undefined = 0,

		/// <summary>
		/// Internal server error (unhandled exception)
		/// </summary>
		[EnumMember]
		InternalServerError = 1,

		#endregion

		#region Activation Code Service

		/// <summary>
		/// Registration code isn't valid
		/// </summary>
		[EnumMember]
		InvalidRegistrationCode = 2,

		/// <summary>
		/// Product for the specified registration code can't be found
		/// </summary>
		[EnumMember]
		ProductNotFound = 3,

		/// <summary>
		/// Product was deleted
		/// </summary>
		[EnumMember]
		ProductDeleted = 4,

		/// <summary>
		/// Product has expired
		/// </summary>
		[EnumMember]
		ProductExpired = 5,

		/// <summary>
		/// Product was banned
		/// </summary>
		[EnumMember]
		ProductIsBanned = 6,

		/// <summary>
		/// Product doesn't allow migration
		/// </summary>
		[EnumMember]
		ProductDoesNotAllowMigration = 7,

		/// <summary>
		/// Product was migrated already
		/// </summary>
		[EnumMember]
		ProductAlreadyMigrated = 8,

		/// <summary>
		/// Test product can't be found on test environment
		/// </summary>
		[EnumMember]
		ProductOnTestEnvironmentNotFound = 9,

		#endregion
	}
}

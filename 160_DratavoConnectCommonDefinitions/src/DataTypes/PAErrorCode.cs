namespace Dratavo.Connect.Common.Definitions.DataTypes
{
  public enum PAErrorCode
  {
    /// <summary>
    /// NotDefined is -1 so that it stays distinct from None, which is 0 and therefore the default
    /// value.
    /// </summary>
    NotDefined = -1,
    None = 0,
    /// <summary>The API Instance with specified PaInstanceId is not found.</summary>
    NoNewApiFound = 1,
    RegistrationFailed = 2,

    APIServerError = 3,
    /// <summary>The API Instance of a cluster member disconnected or was deleted.</summary>
    ApiInstanceDisconnected = 4

  }
}

namespace Dratavo.Connect.Common.Definitions.FileStoreModels
{
  /// <summary>
  /// ActiveAndRemoved is 0, so an unset filter includes both active and removed files.
  /// </summary>
  public enum FileRemovalFilter
  {
    ActiveAndRemoved = 0,

    OnlyActive = 1,

    OnlyRemoved = 2
  }

  /// <summary>
  /// text is the first member, so an unset value means text transfer.
  /// </summary>
  public enum ContentTransfer
  {
    /// <summary>
    /// The content and description of file is returned as Unicode text.
    /// </summary>
    text,

    /// <summary>
    /// The content and description of file is returned encoded into base64 format.
    /// </summary>
    base64
  }


  /// <summary>
  /// Unknown is the first member, so a file not yet checked defaults to Unknown.
  /// </summary>
  public enum CertificateFileCheckResult
  {
    /// <summary>
    /// Not checked yet if it is a certificate.
    /// </summary>
    Unknown,

    /// <summary>
    /// File contains a valid certificate.
    /// </summary>
    IsCertificate,

    /// <summary>
    /// File doesn't contain a certificate.
    /// </summary>
    NotCertificate
  }
}

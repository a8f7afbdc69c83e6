using Dratavo.Connect.ManagementServer.Services.Actions.Global.Builders;

namespace Dratavo.Connect.ManagementServer.Services.Actions.Global;

/// <summary>
/// The ids of the global actions, as their builders give them.
/// </summary>
public static class GlobalActions
{
    /// <summary>
    /// These are const, so each value is copied into the calling code at compile time. A changed
    /// builder ID reaches other assemblies only when they are rebuilt.
    /// </summary>
    public const string AddDeviceToGroup = AddDeviceToGroupActionBuilder.ID;
    public const string ApplyConfiguration = ApplyConfigurationActionBuilder.ID;
    public const string AutoName = AutoNameActionBuilder.ID;
    public const string CreateXsightIncident = CreateXsightIncidentActionBuilder.ID;
    public const string Delay = DelayActionBuilder.ID;
    public const string DeployCertificate = DeployCertificateActionBuilder.ID;
    public const string DeployFilestoreRootCertificate = DeployFilestoreRootCertificateActionBuilder.ID;
    public const string Enroll = EnrollActionBuilder.ID;
    public const string GenerateAndDeployCertificate = GenerateAndDeployCertificateActionBuilder.ID;
    public const string GenerateCertificate = GenerateCertificateActionBuilder.ID;
    public const string PostSlackMessage = PostSlackMessageActionBuilder.ID;
    public const string PostSlackMessageByTemplateId = PostSlackMessageByTemplateIdActionBuilder.ID;
    public const string PushDratavoConnectRootCertificate = PushDratavoConnectRootCertificateBuilder.ID;
    public const string PushFilestoreRootCertificate = PushFilestoreRootCertificateActionBuilder.ID;
    public const string RenameDevice = RenameDeviceActionBuilder.ID;
    public const string SendEmail = SendEmailActionBuilder.ID;
    public const string SendEmailByTemplateId = SendEmailByTemplateIdBuilder.ID;
    public const string SendEventInfoToGoogleCloudPubSub = SendEventInfoToGoogleCloudPubSubActionBuilder.ID;
    public const string SendSMS = SendSMSActionBuilder.ID;
    public const string SendSMSByTemplateId = SendSMSByTemplateIdBuilder.ID;
    public const string SetComplianceStatus = SetComplianceStatusActionBuilder.ID;
    public const string SetDeviceModel = SetDeviceModelActionBuilder.ID;
    public const string SetStatus = SetStatusActionBuilder.ID;
}

/// <summary>
/// The input keys of the global actions whose defaults are filled from the device.
/// </summary>
public static class GlobalActionInputs
{
    /// <summary>
    /// Model is taken from the builder's InputConstants. The device keys below are constants on the
    /// builders themselves.
    /// </summary>
    public const string Model = SetDeviceModelActionBuilder.InputConstants.Model;

    /// <summary>
    /// Callers reach these keys as GlobalActionInputs.Device.Name and so on.
    /// </summary>
    public static class Device
    {
        public const string Name = RenameDeviceActionBuilder.NameKey;
        public const string Description = RenameDeviceActionBuilder.DescriptionKey;
        public const string Status = SetStatusActionBuilder.StatusKey;
    }
}

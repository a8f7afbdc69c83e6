/*
 * Base installer screen that summarizes a service's connection settings for a subclass to reuse.
 * Settings come from InstallerConfigs.ServiceConfigs under the key given by the subclass's
 * ServiceName. FirstTimeInitialize sets the title. RefreshInstance fills the summary labels and
 * records whether the cluster target changed since the previous refresh. Next advances only when
 * ValidateAndSaveChoices returns true; Back and Cancel go through Navigation and MaybeExit, and
 * mouse events feed the drag helpers.
 */
using Serilog;
using Dratavo.Connect.Common.Installer; using Dratavo.Connect.Installer.Properties;

namespace Dratavo.Connect.Installer.Screens;

public partial class ConfigurePAClusterFinalBase : BaseInstallForm
{
    protected static readonly ILogger Log = Serilog.Log.ForContext(typeof(ConfigurePAClusterFinalBase));

    protected ConfigurePAClusterFinalBase()
    {
        InitializeComponent();

        StyleButton(btnBack,   ButtonTypeEnum.BACK)  ;
        StyleButton(btnCancel, ButtonTypeEnum.CANCEL);
        StyleButton(btnNext,   ButtonTypeEnum.NEXT)  ;
    }

    protected virtual ServiceNamesEnum ServiceName { get; }
    /// <summary>
    /// Removes every occurrence of "SOTICONNECTPA" from the enum name, so a value named
    /// SOTICONNECTPAXYZ yields "XYZ".
    /// </summary>
    protected virtual string FriendlyPaName => ServiceName.ToString().Replace("SOTICONNECTPA", "");

    /// <summary>
    /// Holds the cluster target Id from the previous RefreshInstance call; it starts at the int
    /// default of 0, so the first refresh reports a change unless the target's Id is 0.
    /// </summary>
    int KnownClusterTargetProtocolAdapterId { get; set; }
    protected bool ClusterTargetWasChangedSinceLastRefresh { get; private set; }

    protected void FirstTimeInitialize()
    {
        lblTitle.Text = string.Format(Resources.ConfigurePABase_Title, FriendlyPaName);
    }

    protected static void RefreshInstance(ConfigurePAClusterFinalBase instance)
    {
        // Subclasses must supply ServiceName before this runs, because it is the lookup key; the
        // two "pa_connectTo_ms_" keys below are read by indexer, while the override name uses
        // TryGetValue so its absence is allowed.
        var serviceConfig = InstallerConfigs.ServiceConfigs[instance.ServiceName];

        // MS details
        instance.labelMsAddress.Text = string.Format(Resources.PACluster_Final_Address, serviceConfig.ConfigOverrides["pa_connectTo_ms_ip"]);
        instance.labelMsPort.Text    = string.Format(Resources.PACluster_Final_Port   , serviceConfig.ConfigOverrides["pa_connectTo_ms_port"]);

        // Log service details
        instance.labelLsAddress.Text = string.Format(Resources.PACluster_Final_Address, serviceConfig.LogServiceIp);
        instance.labelLsPort.Text    = string.Format(Resources.PACluster_Final_Port   , serviceConfig.LogServicePort);

        // PA name details
        if (serviceConfig.ConfigOverrides.TryGetValue("oneTimeInitSettings.overridePaName", out var overridePaName) &&
            !string.IsNullOrWhiteSpace(overridePaName))
        {
            // A missing, empty or whitespace-only override hides both name labels instead of
            // showing a blank name.
            instance.labelPaName      .Visible = true            ;
            instance.labelPaNameActual.Visible = true            ;
            instance.labelPaNameActual.Text    = overridePaName  ;
        }
        else
        {
            instance.labelPaName      .Visible = false           ;
            instance.labelPaNameActual.Visible = false           ;
        }

        // Clustering target details
        instance.labelClusterTargetPaName.Text = string.Format(Resources.PACluster_Final_ProtocolAdapter, serviceConfig.ProtocolAdapterClusterTarget.Name);
        instance.labelClusterTargetPaType.Text = string.Format(Resources.PACluster_Final_Type            , serviceConfig.ProtocolAdapterClusterTarget.IsCluster ? Resources.Common_PaIsCluster : Resources.Common_PaIsStandalone);

        // Check if the cluster selection changed
        instance.ClusterTargetWasChangedSinceLastRefresh = instance.KnownClusterTargetProtocolAdapterId != serviceConfig.ProtocolAdapterClusterTarget.Id;
        // Must run after the comparison above; storing first would make the change flag always
        // false.
        instance.KnownClusterTargetProtocolAdapterId = serviceConfig.ProtocolAdapterClusterTarget.Id;
    }

    protected virtual bool ValidateAndSaveChoices() => true;

    private void BtnViewLog_Click(object sender, EventArgs    e) => ViewLog();
    private void BtnBack_Click   (object? sender, EventArgs? e) => Navigation.Back(this);
    private void BtnNext_Click   (object? sender, EventArgs? e)
    {
        // The base ValidateAndSaveChoices always returns true; an override returning false keeps
        // the user on this screen.
        if (ValidateAndSaveChoices())
            Navigation.Next(this);
    }
    private void BtnCancel_Click (object? sender, EventArgs? e)
    {
        if (MaybeExit(this))
        {
            Application.Exit();
        }
    }

    private void OnMouseDown(object? sender, MouseEventArgs e) => MouseDownDrag(sender, e);
    private void OnMouseMove(object? sender, MouseEventArgs e) => MouseMoveDrag(sender, e);
    private void OnMouseUp  (object? sender, MouseEventArgs e) => MouseUpDrag  (sender, e);
}

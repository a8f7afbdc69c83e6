#region

using CloudLinkAdminUtility.Data;

using UserInterfaceWpf.Commands;

#endregion

namespace CloudLinkAdminUtility.ViewModels
{
	/// <summary>
	/// Represents the view model for the status panel in the admin utility.
	/// </summary>
	public class StatusPanelViewModel : NotifyPropertyChangedBase
	{
		/// <summary>
		/// Each entry pairs a display name with a command that toggles one service entry in the
		/// agent configuration.
		/// </summary>
		private readonly StatusInfo _ldap;
		private readonly StatusInfo _adcs;
		private readonly StatusInfo _sts;

		/// <summary>
		/// Initializes a new instance of the StatusPanelViewModel class.
		/// </summary>
		public StatusPanelViewModel()
		{
			_ldap = new StatusInfo
			{
				Name = "LDAP",
				ComponentEnableCommand = new Command(OnLdapComponentEnabledCommand, true)
			};

			_adcs = new StatusInfo
			{
				Name = "ADCS",
				ComponentEnableCommand = new Command(OnAdcsComponentEnabledCommand, true)
			};

			_sts = new StatusInfo
			{
				Name = "STS",
				ComponentEnableCommand = new Command(OnStsComponentEnabledCommand, true)
			};
		}

		#region Properties

		/// <summary>
		/// Gets the status information for LDAP.
		/// </summary>
		public StatusInfo Ldap => _ldap;

		/// <summary>
		/// Gets the status information for ADCS.
		/// </summary>
		public StatusInfo Adcs => _adcs;

		/// <summary>
		/// Gets the status information for STS.
		/// </summary>
		public StatusInfo Sts => _sts;

		#endregion

		#region Command Handlers

		/// <summary>
		/// Enables or disables the LDAP component based on the provided parameter.
		/// </summary>
		/// <param name="parameter">The parameter indicating whether to enable or disable the LDAP component.</param>
		private static void OnLdapComponentEnabledCommand(object parameter)
		{
			// The parameter must be a boxed bool, or the cast throws. The getter is null until a
			// configuration file has been loaded, and the change stays in memory until
			// MainModel.Save.
			MainModel.Instance.RemoteContextServiceConfiguration.Enabled = (bool)parameter;
		}

		/// <summary>
		/// Enables or disables the ADCS component based on the provided parameter.
		/// </summary>
		/// <param name="parameter">The parameter indicating whether to enable the ADCS component.</param>
		private static void OnAdcsComponentEnabledCommand(object parameter)
		{
			// Same rules as the LDAP handler: a bool parameter and a loaded configuration.
			MainModel.Instance.RemoteAdcsManagerServiceConfiguration.Enabled = (bool)parameter;
		}

		/// <summary>
		/// Handles the command when the STS component is enabled or disabled.
		/// </summary>
		/// <param name="parameter">The parameter indicating whether the STS component is enabled or disabled.</param>
		private static void OnStsComponentEnabledCommand(object parameter)
		{
			// Same rules as the LDAP handler: a bool parameter and a loaded configuration.
			MainModel.Instance.RemoteSecurityTokenServiceContextConfiguration.Enabled = (bool)parameter;
		}

		#endregion
	}
}

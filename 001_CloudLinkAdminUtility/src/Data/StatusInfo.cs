using System.Windows.Input;

namespace CloudLinkAdminUtility.Data
{
	/// <summary>
	/// One component row of the status panel: its name, whether the agent configuration has an entry for it, whether
	/// that entry is enabled, and the command that turns it on or off.
	/// </summary>
	public class StatusInfo : NotifyPropertyChangedBase
	{
		private bool _hasConfiguration;
		private bool _enabled;

		public string Name { get; set; }

		public ICommand ComponentEnableCommand { get; set; }

		public bool HasConfiguration
		{
			get { return _hasConfiguration; }
			set
			{
				_hasConfiguration = value;
				OnPropertyChanged(() => HasConfiguration);
			}
		}

		public bool Enabled
		{
			get { return _enabled; }
			set
			{
				_enabled = value;
				OnPropertyChanged(() => Enabled);
			}
		}
	}
}

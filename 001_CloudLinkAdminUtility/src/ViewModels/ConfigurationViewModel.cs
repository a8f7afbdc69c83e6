using System.Collections.ObjectModel;
using Dratavo.CloudLinkAgent.NetCore.Setup;

namespace CloudLinkAdminUtility.ViewModels
{
	/// <summary>
	/// The broker connections of the "outbound" section, the one selected (by agent identifier) and the text pasted
	/// into the add-connection dialog.
	/// </summary>
	public class ConfigurationViewModel : ViewModelBase
	{
		private string _selectedConnection;
		private string _configurationText;

		public ObservableCollection<CloudLinkAgentConfigurationData> Connections { get; } = new ObservableCollection<CloudLinkAgentConfigurationData>();

		public string SelectedConnection
		{
			get { return _selectedConnection; }
			set
			{
				_selectedConnection = value;
				OnPropertyChanged(() => SelectedConnection);
			}
		}

		public string ConfigurationText
		{
			get { return _configurationText; }
			set
			{
				_configurationText = value;
				OnPropertyChanged(() => ConfigurationText);
			}
		}
	}
}

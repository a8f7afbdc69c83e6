namespace CloudLinkAdminUtility.ViewModels
{
	/// <summary>
	/// The file and security key of a connection import.
	/// </summary>
	public class ImportConfigurationViewModel : ViewModelBase
	{
		private string _fileName;
		private string _securityKey;

		public string FileName
		{
			get { return _fileName; }
			set
			{
				_fileName = value;
				OnPropertyChanged(() => FileName);
			}
		}

		public string SecurityKey
		{
			get { return _securityKey; }
			set
			{
				_securityKey = value;
				OnPropertyChanged(() => SecurityKey);
			}
		}
	}

	/// <summary>
	/// Data context of the import window; its ImportConfiguration control binds to ImportConfigurationViewModel.
	/// </summary>
	public class ImportConfigurationMainViewModel : ViewModelBase
	{
		public ImportConfigurationViewModel ImportConfigurationViewModel { get; } = new ImportConfigurationViewModel();
	}
}

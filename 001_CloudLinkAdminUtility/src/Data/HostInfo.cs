using Dratavo.CloudLink.Abstractions.LegacyContracts.Configuration;

namespace CloudLinkAdminUtility.Data
{
	/// <summary>
	/// Property changed model binding class is more conveniently wrapped with this call
	/// </summary>
	public class HostInfo : NotifyPropertyChangedBase, IAccessibleHostConfiguration
	{
		/// <summary>
		/// Id is fixed at construction. The parameterless constructor leaves Id at 0 and HostName
		/// null, which the host collection validator rejects.
		/// </summary>
		private readonly int _id;
		private string _hostName;

		public HostInfo()
		{
		}

		public HostInfo(int id, string hostName)
		{
			_id = id;
			_hostName = hostName;
		}

		public int Id
		{
			get
			{
				return _id;
			}
		}

		public string HostName
		{
			get
			{
				return _hostName;
			}

			set
			{
				_hostName = value;
				OnPropertyChanged(() => HostName);
			}
		}
	}
}

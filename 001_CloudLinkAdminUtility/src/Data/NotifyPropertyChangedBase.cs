using System;
using System.ComponentModel;
using System.Linq.Expressions;

namespace CloudLinkAdminUtility.Data
{
	/// <summary>
	/// Raises PropertyChanged with the name taken from a property expression, e.g. OnPropertyChanged(() => Fqdn).
	/// </summary>
	public class NotifyPropertyChangedBase : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged<T>(Expression<Func<T>> property)
		{
			var member = (MemberExpression)property.Body;
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(member.Member.Name));
		}
	}
}

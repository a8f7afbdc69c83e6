using System.Collections.Generic;
using Dratavo.HelpDesk.Service.Contracts.RemoteControl;

namespace Dratavo.HelpDesk.Service.RemoteControl.RestApi.Providers
{
	/// <summary>
	/// Remote control provider interface
	/// </summary>
	public interface IRemoteControlProvider
	{
		/// <summary>
		/// Updates remote control certificate
		/// </summary>
		/// <param name="certificate">Certificate</param>
		void UpdateRemoteControlCertificate(RemoteControlCertificateModel certificate);
		
		/// <summary>
		/// Removes remote control certificate by MC connection Id
		/// </summary>
		/// <param name="mobiControlConnectionId">MC connection Id</param>
		void DeleteRemoteControlCertificate(int mobiControlConnectionId);

		/// <summary>
		/// Gets all remote control certificates.
		/// </summary>
		/// <returns>Collection of certificates</returns>
		ICollection<RemoteControlCertificateModel> GetAll();

		/// <summary>
		/// Gets all remote control certificates by mcConnectionId
		/// </summary>
		/// <param name="mcConnectionId">mcConnectionId</param>
		/// <returns>Optional certificates</returns>
		RemoteControlCertificateModel GetCertificateByMobiControlConnectionId(int mcConnectionId);
	}
}

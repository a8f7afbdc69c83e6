/*
 * Implements the remote control certificate provider on top of a certificate data provider, keyed
 * by connection id. Writes go through ToData, so certificate and key strings are RSA-encrypted
 * before Insert or Update, and reads return rows converted with ToModel. When the
 * MobiControlConnectionDefault feature toggle is on, a default certificate from the
 * remoteControlService configuration section is exposed under id 0. That default passes through
 * the same encryption so it matches stored entries. Each public method brackets its work with
 * TraceBegin and TraceEnd log calls.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using log4net;

using Dratavo.HelpDesk.Framework.Core;
using Dratavo.HelpDesk.Framework.Core.Configuration;
using Dratavo.HelpDesk.Framework.Core.Cryptography;
using Dratavo.HelpDesk.Service.Contracts.RemoteControl;
using Dratavo.HelpDesk.Service.RemoteControl.Database.Interface;
using Dratavo.HelpDesk.Service.RemoteControl.RestApi.Models;

namespace Dratavo.HelpDesk.Service.RemoteControl.RestApi.Providers
{
	/// <summary>
	/// Default implementation for Remote control provider
	/// </summary>
	public class DefaultRemoteControlProvider : IRemoteControlProvider
	{
		private static readonly ILog Log = LogManager.GetLogger(typeof(DefaultRemoteControlProvider));

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the DefaultRemoteControlProvider class
		/// </summary>
		/// <param name="rcCertificatesDataProvider">RC certificates data provider</param>
		/// <param name="rsaKey">RSA key</param>
		/// <param name="configurationManager">Configuration manager</param>
		public DefaultRemoteControlProvider(IRcCertificatesDataProvider rcCertificatesDataProvider, IRsaKey rsaKey, IConfigurationManager configurationManager)
		{
			RcCertificatesDataProvider = rcCertificatesDataProvider;
			RsaKey = rsaKey;
			ConfigurationManager = configurationManager;
		}
		#endregion

		#region Properties

		private IRcCertificatesDataProvider RcCertificatesDataProvider { get; set; }
		private IRsaKey RsaKey { get; set; }
		private IConfigurationManager ConfigurationManager { get; set; }
		#endregion

		#region Public Functions

		/// <summary>
		/// Updates RC certificates
		/// </summary>
		/// <param name="certificate">Certificate</param>
		/// <exception cref="ArgumentNullException">certificate can not be null</exception>
		public void UpdateRemoteControlCertificate(RemoteControlCertificateModel certificate)
		{
			Log.TraceBegin();

			if (certificate == null)
			{
				throw new ArgumentNullException("certificate");
			}

			// Encrypting before the lookup means an encryption failure throws SecurityException
			// before the database is read or written.
			RcCertificatesData data = certificate.ToData(RsaKey);

			int mobiControlConnectionId = certificate.McId;

			// Several rows may match one connection id. Only the first is updated, and a new row
			// is inserted only when none match.
			ICollection<RcCertificatesData> certificatesData = RcCertificatesDataProvider.GetByMobiControlConnectionId(mobiControlConnectionId);

			if (certificatesData.Count > 0)
			{
				// Copies the id of the first existing row so that Update addresses that row.
				data.RcCertificateId = certificatesData.First().RcCertificateId;
				// Starts as None and gains a flag for each column whose incoming value is null. A
				// model with KeyData null and CertificateData set yields just KeyData, and one
				// with both set leaves None.
				RcCertificatesDataColumns columnSpecifier = RcCertificatesDataColumns.None;

				if (data.CertificateData == null)
				{
					columnSpecifier |= RcCertificatesDataColumns.CertificateData;
				}
				if (data.KeyData == null)
				{
					columnSpecifier |= RcCertificatesDataColumns.KeyData;
				}

				RcCertificatesDataProvider.Update(data, columnSpecifier);
			}
			else
			{
				RcCertificatesDataProvider.Insert(data);
			}

			Log.TraceEnd();
		}

		/// <summary>
		/// Removes RC certificate
		/// </summary>
		/// <param name="mobiControlConnectionId">MC connection Id</param>
		public void DeleteRemoteControlCertificate(int mobiControlConnectionId)
		{
			Log.TraceBegin();

			// Only the first matching row is deleted, and when no row matches the call does
			// nothing.
			ICollection<RcCertificatesData> certificatesData = RcCertificatesDataProvider.GetByMobiControlConnectionId(mobiControlConnectionId);

			if (certificatesData.Count > 0)
			{
				int id = certificatesData.First().RcCertificateId;
				RcCertificatesDataProvider.Delete(id);
			}

			Log.TraceEnd();
		}

		/// <summary>
		/// Gets all remote control certificates.
		/// </summary>
		/// <returns>Collection of certificates</returns>
		public ICollection<RemoteControlCertificateModel> GetAll()
		{
			Log.TraceBegin();

			Collection<RemoteControlCertificateModel> certificateModels = new Collection<RemoteControlCertificateModel>();

            // get default
            if (FeatureToggles.IsEnabled("MobiControlConnectionDefault"))
            {
                // The default entry comes from configuration, not the database, uses McId 0 and is
                // listed ahead of the stored rows.
                RemoteControlServiceConfigSection config = (RemoteControlServiceConfigSection) ConfigurationManager.GetSection("remoteControlService");
                RemoteControlCertificateModel model = new RemoteControlCertificateModel
                    {
                        McId = 0,
                        CertificateData = config.MobiControlManagerCertificate.CertificateData,
                        KeyData = config.MobiControlManagerCertificate.KeyData
                    };
                // Round-tripping through ToData and then ToModel encrypts the configured strings.
                // The default entry therefore carries them in the same encrypted form that
                // UpdateRemoteControlCertificate stores.
                RcCertificatesData data = model.ToData(RsaKey);
                certificateModels.Add(data.ToModel());
            }

			// get others
			ICollection<RcCertificatesData> certificatesData = RcCertificatesDataProvider.GetAll();

			// Stored rows are returned as held, with no decryption.
			foreach (RcCertificatesData data in certificatesData)
			{
				certificateModels.Add(data.ToModel());
			}

			Log.TraceEnd();

			return certificateModels;
		}

		/// <summary>
		/// Gets all remote control certificates by mcConnectionId
		/// </summary>
        /// <param name="mcConnectionId">mcConnectionId</param>
		/// <returns>Optional certificates</returns>
		public RemoteControlCertificateModel GetCertificateByMobiControlConnectionId(int mcConnectionId)
		{
			Log.TraceBegin();
		    RemoteControlCertificateModel certificate = null;
            // Positive ids are looked up in the database, while 0 or any negative id falls back to
            // the configured default. The result stays null when the toggle is off or no row
            // matches; for example, id 5 with no stored row returns null even with the toggle on.
            if (mcConnectionId > 0)
            {
                ICollection<RcCertificatesData> certificates = RcCertificatesDataProvider.GetByMobiControlConnectionId(mcConnectionId);
                RcCertificatesData first = certificates.FirstOrDefault();
                if (first != null)
                {
                    certificate = first.ToModel();
                }
            }
            else if (FeatureToggles.IsEnabled("MobiControlConnectionDefault"))
            {
                RemoteControlServiceConfigSection config = (RemoteControlServiceConfigSection)ConfigurationManager.GetSection("remoteControlService");
                RemoteControlCertificateModel model = new RemoteControlCertificateModel
                {
                    McId = 0,
                    CertificateData = config.MobiControlManagerCertificate.CertificateData,
                    KeyData = config.MobiControlManagerCertificate.KeyData
                };
                // Same encryption round trip as in GetAll, so this default matches the entry
                // GetAll lists first.
                RcCertificatesData data = model.ToData(RsaKey);
                certificate = data.ToModel();
            }
            Log.TraceEnd();
			return certificate;
		}

		#endregion
	}
}

/*
 * Packs a signing certificate and an encryption certificate into one encrypted JSON text and
 * unpacks them again; also declares the kinds of CloudLink URL.
 */
using System;
using Newtonsoft.Json;
using Dratavo.TelnoNex.Persistence.SensitiveData;

namespace Dratavo.TelnoNex.Persistence.CloudLink
{
	internal static class CloudLinkUtils
	{
		public static Tuple<byte[], byte[]> GetCertificates(SensitiveDataManipulations sensitiveDataManipulations, byte[] data, int keyId)
		{
			// Json.NET turns the Base64 strings written by GetCertificatesData back into byte
			// arrays.
			return JsonConvert.DeserializeObject<Tuple<byte[], byte[]>>(sensitiveDataManipulations.DecryptText(keyId, data));
		}

		public static Tuple<byte[], int> GetCertificatesData(SensitiveDataManipulations sensitiveDataManipulations, byte[] signingCertificate, byte[] encryptionCertificate)
		{
			// The certificates are Base64 strings inside the JSON tuple, and the returned pair
			// matches the data and keyId arguments of GetCertificates.
			return sensitiveDataManipulations.EncryptText(JsonConvert.SerializeObject(Tuple.Create(Convert.ToBase64String(signingCertificate), Convert.ToBase64String(encryptionCertificate))));
		}
	}
	/// <summary>
	/// Keys of the map built by MobiControlVersionSpecificUrlHandler, which never gives
	/// Authorization a path.
	/// </summary>
	public enum UrlTypes
	{
		Authorization ,
		Discovery,
		Configuration,
		ClientCertificate
	}
}

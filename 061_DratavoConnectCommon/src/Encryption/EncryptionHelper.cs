using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Security.Cryptography;
using Dratavo.Connect.Common.Logging;
using ILogger = Serilog.ILogger;

namespace Dratavo.Connect.Common.Encryption
{
	[ExcludeFromCodeCoverage] //exclude this class from test coverage since it needs to be verified in runtime scenarios
	public static class EncryptionHelper
	{
		private static readonly ILogger Log = new LazyLogger(MethodBase.GetCurrentMethod()!.DeclaringType!);
		private static readonly RandomNumberGenerator rng;
		/// <summary>
		/// 32 bytes, i.e. a 256-bit key, which is 44 characters once base64 encoded.
		/// </summary>
		public const int ByteKeyLength = 32;

		/// <summary>
		/// One generator instance is created once and shared by all callers of this class.
		/// </summary>
		static EncryptionHelper()
		{
			rng = RandomNumberGenerator.Create();
		}

		/// <summary>
		/// Retrieves a new set of bytes from the RandomNumberGenerator singleton guaranteed to be random and suitable for cryptography.
		/// </summary>
		public static string CreateEncryptionKey()
		{
			var key = CreateEncryptionKeyBytes();
			return Convert.ToBase64String(key);
		}

		/// <summary>
		/// Retrieves a new set of bytes from the RandomNumberGenerator singleton guaranteed to be random and suitable for cryptography.
		/// </summary>
		public static byte[] CreateEncryptionKeyBytes()
		{
			var key = new byte[ByteKeyLength];
			rng.GetBytes(key);
			return key;
		}
	}
}

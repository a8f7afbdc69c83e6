using System.Security.Cryptography;

// ReSharper disable once CheckNamespace
namespace Dratavo.Cryptography
{
	/// <summary>
	/// A helper class for creating challenges.
	/// </summary>
	public static class ChallengeCreator
	{
		/// <summary>
		/// Creates a random challenge.
		/// </summary>
		/// <returns>A byte array representing our key, 16 bytes.</returns>
		public static byte[] CreateChallenge()
		{
			// NOTE: while we technically support exactly 16 bytes at this moment it is not technically required.
			const int length = 16;

			// 16 bytes give 128 bits of randomness.
			var data = new byte[length];

			// Uses a cryptographic random generator; the instance created here is never disposed.
			RandomNumberGenerator.Create().GetBytes(data);

			return data;
		}
	}
}

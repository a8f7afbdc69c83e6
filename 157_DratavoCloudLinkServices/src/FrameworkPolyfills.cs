#if NETFRAMEWORK
using System;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;

// In the global namespace, so every linked file finds the members.

/// <summary>
/// Static members of .NET 6+ that the linked 149 and 189 sources call; .NET Framework lacks them.
/// </summary>
internal static class FrameworkPolyfills
{
    extension(ArgumentNullException)
    {
        public static void ThrowIfNull(object argument, [CallerArgumentExpression(nameof(argument))] string paramName = null)
        {
            if (argument == null)
            {
                throw new ArgumentNullException(paramName);
            }
        }
    }

    extension(RandomNumberGenerator)
    {
        public static byte[] GetBytes(int count)
        {
            var bytes = new byte[count];
            using (var generator = RandomNumberGenerator.Create())
            {
                generator.GetBytes(bytes);
            }
            return bytes;
        }
    }
}
#endif

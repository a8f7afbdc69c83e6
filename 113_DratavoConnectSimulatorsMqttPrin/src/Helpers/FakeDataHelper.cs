/*
 * Builds random strings by picking each character independently from a character set, using a
 * fresh Random per call; a length of zero yields an empty string.
 */
using System;
using System.Linq;

namespace Dratavo.Connect.Simulators.Mqtt.Printers.Helpers;

public static class FakeDataHelper {
    private const string AllowedChars = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";

    public static string GenerateStringOfLength( int length, string chars = AllowedChars ) {
        var random = new Random();
        return new string( Enumerable.Repeat( chars, length )
            .Select( s => s[random.Next( s.Length )] ).ToArray() );
    }
}

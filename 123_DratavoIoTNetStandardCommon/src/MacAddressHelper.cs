/*
 * Reduces a MAC address string to bare uppercase hex digits and renders it in five layouts,
 * matching FormatsCount. GetAllFormats always standardizes first, so any separators in the input
 * are dropped before the digits are regrouped.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dratavo.IoT.NetStandardCommon
{
    public class MacAddressHelper
    {
        public const int FormatsCount = 5;

        public static string[] GetAllFormats(string inputMac)
        {
            var standardized = Standardize(inputMac);

            var rawFormat = standardized;
            var dashSeparatedHex = String.Join("-", SplitIntoGroups(standardized, 2));
            var colonSeparatedHex = String.Join(":", SplitIntoGroups(standardized, 2));
            var dotSeparatedHex = String.Join(".", SplitIntoGroups(standardized, 4));
            // With "001A2B3C4D5E" the dot form is "001A.2B3C.4D5E" and the space form is "001A2B
            // 3C4D5E".
            var spaceSeparatedHex = String.Join(" ", SplitIntoGroups(standardized, 6));

            return new[]
            {
                rawFormat,
                dashSeparatedHex,
                colonSeparatedHex,
                dotSeparatedHex,
                spaceSeparatedHex
            };
        }

        public static string Standardize(string inputMac)
        {
            // If we get string.Empty or "" or null, just return it unchanged
            if (string.IsNullOrWhiteSpace(inputMac))
            {
                // Whitespace-only input is returned as it is, without stripping.
                return inputMac;
            }

            var validHexCharacters = "0123456789ABCDEFabcdef";

            // Every non-hex character (separators, spaces, letters past F) is removed before
            // uppercasing, so "00:1a-2b" becomes "001A2B".
            return new string(inputMac.Where(c => validHexCharacters.Contains(c)).ToArray()).ToUpper();
        }

        private static IEnumerable<string> SplitIntoGroups(string str, int groupSize)
        {
            // Integer division drops trailing digits that don't fill a whole group: 12 digits in
            // groups of 6 give two groups, but 13 digits would lose the last one.
            return Enumerable.Range(0, str.Length / groupSize).Select(i => str.Substring(i * groupSize, groupSize));
        }
    }
}

using Dratavo.PrintServer.Common.Definitions;

namespace Dratavo.Connect.Protocols.Stacks.Rest.Print
{
    /// <summary>
    /// Settings model for printers.
    /// </summary>
    public class PrinterSettings : RestSettings
    {
        private const string DeviceIdsKey = "did";

        /// <summary>
        /// Port number of the printer.
        /// </summary>
        public int Port { get; set; }

        /// <summary>
        /// Manufacturer of the printer.
        /// </summary>
        public string Manufacturer { get; set; }

        /// <summary>
        /// Model of the printer.
        /// </summary>
        public string Model { get; set; }

        /// <summary>
        /// Language to use when printing.
        /// </summary>
        public PrinterLanguage PrintLanguage { get; set; }

        /// <summary>
        /// A collection of associated device IDs to this printer instance.
        /// </summary>
        public IEnumerable<string> DeviceIds
        {
            get
            {
                // The value is stored as a comma-separated string. For example, "a, ,b" yields
                // ["a","b"], because empty entries are dropped and whitespace is trimmed.
                var deviceListString = GetValue<string>(DeviceIdsKey)?.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
                // A missing key gives an empty sequence rather than null.
                return deviceListString ?? Enumerable.Empty<string>();
            }
            // A value is joined without trimming and read back trimmed, so the ids written and the
            // ids read can differ.
            set => TrySetValue(DeviceIdsKey, string.Join(',', value), true);
        }

        /// <summary>
        /// The devices ID CSV string for the printer.
        /// </summary>
        public string DeviceIdsString => GetValue<string>(DeviceIdsKey);
    }
}

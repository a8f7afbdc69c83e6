/*
 * Shared literals for macro templates: the marker and escaped-marker strings with precomputed
 * lengths, the default-value separator, macro ids and default property ids.
 */
namespace Dratavo.Connect.ManagementServer.Services.Macros
{
    public static class MacrosConstants
    {
        #region Constants
        public const string DefaultValueSeparator = "?";

        /// <summary>
        /// Computed once at type initialization from the const, so parsing code need not call
        /// Length repeatedly.
        /// </summary>
        public static readonly int DefaultValueSeparatorLength = DefaultValueSeparator.Length;

        public const char MacroTemplateMarker = '%';

        public static readonly string MacroTemplateMarkerString = MacroTemplateMarker.ToString();

        /// <summary>
        /// The escaped form is the marker repeated three times. With '%' it is "%%%", and the
        /// length below is 3.
        /// </summary>
        public static readonly string MacroTemplateMarkerEscapedString = MacroTemplateMarkerString + MacroTemplateMarkerString + MacroTemplateMarkerString;

        public static readonly int MacroTemplateMarkerEscapedStringLength = MacroTemplateMarkerEscapedString.Length;

        /// <summary>
        /// The same strings appear as literals in the AllMacrosCollection constructor, so the two
        /// places must be kept equal by hand for lookups by these ids to succeed.
        /// </summary>
        public const string MacroIdSerialNumber = "SERIAL_NUMBER";

        public const string MacroIdDeviceId = "DEVICEID";

        public const string MacroIdDeviceType = "DEVICETYPE";

        public const string MacroIdDeviceLabel = "DEVICELABEL";

        public const string MacroIdManufacturer = "MANUFACTURER";

        public const string MacroIdVersion = "VERSION";

        public const string MacroIdModel = "MODEL";

        public const string MacroIdApiDeviceId = "APIDEVICEID";

        public const string DefaultManufacturerPropertyId = "base-module#manufacturer";

        public const string DefaultSerialNumberPropertyId = "GenericDeviceState#serial-number";

        public const string DefaultModelPropertyId = "base-module#model-id";
        #endregion
    }
}

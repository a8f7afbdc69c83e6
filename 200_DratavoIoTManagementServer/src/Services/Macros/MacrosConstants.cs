/*
 * Shared macro names, default property ids and the characters used to parse macro templates.
 */
namespace Dratavo.IoT.ManagementServer.Services.Macros
{
    public static class MacrosConstants
    {
        /// <summary>
        /// These ids repeat, as literals, the names registered in AllMacrosCollection; both places
        /// must change together.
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

        public const string DefaultValueSeparator = "?";
        /// <summary>
        /// This is computed when the type is initialized, so it is 1 while the separator is a
        /// single character.
        /// </summary>
        public static readonly int DefaultValueSeparatorLength = DefaultValueSeparator.Length;

        public const char MacroTemplateMarker = '%';
        /// <summary>
        /// This string form is what MacroProbe passes to MacroTemplateString as the marker.
        /// </summary>
        public static readonly string MacroTemplateMarkerString = MacroTemplateMarker.ToString();
        /// <summary>
        /// Three markers in a row, giving a length of 3 in the next field.
        /// </summary>
        public static readonly string MacroTemplateMarkerEscapedString = MacroTemplateMarker.ToString() + MacroTemplateMarker.ToString() + MacroTemplateMarker.ToString();
        public static readonly int MacroTemplateMarkerEscapedStringLength = MacroTemplateMarkerEscapedString.Length;
    }
}

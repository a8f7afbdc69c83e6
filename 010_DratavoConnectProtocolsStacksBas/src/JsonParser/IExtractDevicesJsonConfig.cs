using Dratavo.Connect.Protocols.Utilities.PADefinitions;

namespace Dratavo.Connect.Protocols.Stacks.Base.JsonParser
{
    /// <summary>
    /// Interface for defining the json configuration arg
    /// for Grid and URI Json Parser logic.
    /// </summary>
    public interface IExtractDevicesJsonConfig
    {
        /// <summary>
        /// Device ID path
        /// </summary>
        string DeviceIdPath { get; }
        
        /// <summary>
        /// Device ID path provided by API json config
        /// </summary>
        public string ApiDeviceIdPath => null;

        /// <summary>
        /// Device type path
        /// </summary>
        string DeviceTypePath { get; }

        /// <summary>
        /// Device type template
        /// </summary>
        public DeviceTypeTemplate DeviceTypeTemplate => null;

        /// <summary>
        /// Secondary device type path
        /// </summary>
        public string FallbackDeviceTypePath => null;

        /// <summary>
        /// Default device type
        /// </summary>
        public string DefaultDeviceType => null;

        /// <summary>
        /// Function to format the device type after it has been extracted 
        /// </summary>
        public System.Func<string, string> FormatDeviceType => null;
    }
}

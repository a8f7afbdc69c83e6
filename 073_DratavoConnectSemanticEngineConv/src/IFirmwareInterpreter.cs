using System.Collections.Generic;
using Dratavo.Connect.SemanticEngine.Conversions.Interpreters;

namespace Dratavo.Connect.SemanticEngine.Conversions
{
    /// <summary>
    /// <see cref="IFirmwareInterpreter"/> Extension Points
    /// </summary>
    public interface IFirmwareInterpreter
    {
        /// <summary>
        /// Name of the Interpreter
        /// </summary>
        /// <returns>Name</returns>
        string Name { get; }

        /// <summary>
        /// List of models the Script Supports
        /// </summary>
        List<string> Models { get; }

        /// <summary>
        /// Method to return the metadata of the firmware file provided,
        /// such as architecture and version an supported models
        /// </summary>
        /// <param name="fileName">File Name</param>
        /// <param name="firmwareBytes">File Bytes</param>
        /// <returns>Metadata</returns>
        FirmwareMetadata GetMetadata(string fileName, List<byte> firmwareBytes);

        /// <summary>
        /// Method to validate. if the raw version string is valid,
        /// given the specific interpreter's requirements
        /// </summary>
        /// <param name="rawVersionString">Raw Version String from Firmware Header</param>
        /// <returns>True if valid/False if not</returns>
        bool ValidateVersion(string rawVersionString);

        /// <summary>
        /// Method to compare the device state version string(value) ot the firmware file version
        /// represented by this instance of <see cref="IFirmwareInterpreter"/>
        /// to calculate which version is "higher" or "greater".
        /// Requires a check with <see cref="ValidateVersion(string)"/> to be
        /// called before calling this function.
        /// </summary>
        /// <param name="deviceStateVersion">Device State's version of firmware</param>
        /// <param name="firmwareFileVersion">Firmware File's version of firmware</param>
        /// <returns>0 = Versions are equal, 
        /// 1 = Order is First to Last Device State Version to Firmware Version, 
        /// -1 = Order is First to Last Firmware Version to Device State Version, 
        /// -2 = Invalid Versions, cannot compare</returns>
        int CompareVersions(string deviceStateVersion, string firmwareFileVersion);
    }
}

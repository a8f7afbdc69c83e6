using System;

namespace Dratavo.Connect.SemanticEngine.Conversions.Interpreters
{
    /// <summary>
    /// Interface for the firmware engine to load firmware scripts
    /// </summary>
    public interface IFirmwareInterpreterEngine
    {
        /// <summary>
        /// Method to load a directory of firmware scripts
        /// </summary>
        /// <param name="directory">Directory Path</param>
        /// <returns>True/False if at least one script is/isn't loaded</returns>
        public bool LoadDirectory(string directory);

        /// <summary>
        /// Method to Interpret the firmware file provided
        /// </summary>
        /// <param name="fileName">File Name required</param>
        /// <param name="fileBytes">File Bytes required</param>
        /// <returns>Firmware Metadata or null if couldn't be read</returns>
        public FirmwareMetadata? InterpretFirmware(string fileName, byte[] fileBytes);

        /// <summary>
        /// Method to the an <see cref="IFirmwareInterpreter"/> loaded in the engine
        /// based on its name
        /// </summary>
        /// <param name="name">Interpreter Name</param>
        /// <param name="interpreter">(OUT) Interpreter</param>
        /// <returns>True/False if the Interpreter is/isn't returned</returns>
        public bool TryGet(string name, out IFirmwareInterpreter? interpreter);

        /// <summary>
        /// Method to validate if the version string follows
        /// the interpreter's required formatting
        /// </summary>
        /// <param name="version">Version as read</param>
        /// <param name="interpreterName">Interpeter's validate check</param>
        /// <returns>True if valid/False if not</returns>
        public bool ValidateFirmwareVersion(string version, string interpreterName);

        /// <summary>
        /// Method to validate and compare the device state version string(value) ot the firmware file version
        /// represented by this instance of <see cref="IFirmwareInterpreter"/>
        /// to calculate which version is "higher" or "greater".
        /// </summary>
        /// <param name="deviceStateFirmwareVersion">Device State's version of firmware</param>
        /// <param name="firmwareFileVersion">Firmware File's version of firmware</param>
        /// <param name="interpreter">Firmware Interpreter to be used</param>
        /// <returns>0 = Versions are equal, 
        /// 1 = Order is First to Last Device State Version to Firmware Version, 
        /// -1 = Order is First to Last Firmware Version to Device State Version, 
        /// -2 = Invalid Versions, cannot compare</returns>
        public int CompareFirmwareVersions(string deviceStateFirmwareVersion, string firmwareFileVersion, IFirmwareInterpreter interpreter);
    }
}

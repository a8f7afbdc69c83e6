namespace Dratavo.Connect.SemanticEngine.Models.Data
{
    /// <summary>
    /// Summary of a datatype, which is defined in a device definition file.
    /// </summary>
    public interface IDataType
    {
        /// <summary>
        /// The name of the DataType
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Unit of measurement, if any
        /// </summary>
        string UnitOfMeasure { get; }

        /// <summary>
        /// Preferred units applicable for the parameter when measuring device metrics(only CPU, disk space and battery) using metric units.
        /// For example: GB, C, MB etc.,
        /// </summary>
        string PreferredMetricUnits { get; }

        /// <summary>
        /// Determines a preferred units applicable for the parameter when measuring device metrics(only CPU, disk space and battery) using imperial units.
        /// For example: GB, F, MB etc.,
        /// </summary>
        string PreferredImperialUnits { get; }

        /// <summary>
        /// Specifies maximum length (number of UTF- 8 characters) for the data type. This can be specified only for string type.
        /// </summary>
        uint? MaxStringLength { get; }

        /// <summary>
        /// ///Specifies maximum file size (specified in Kilobytes) for file type. An alert will be thrown if the given file is larger than the size specified.
        /// </summary>
        uint? MaxFileSizeKb { get; }

        /// <summary>
        /// Determines the display precision (No. of decimal places to be displayed) for the parameter. This can be specified only for numeric type.
        /// </summary>
        string DisplayPrecision { get; }

        /// <summary>
        /// Determines the step size to be used for control action when specified. This can be specified only for numeric type.
        /// </summary>
        double? StepSize { get; }
    }
}

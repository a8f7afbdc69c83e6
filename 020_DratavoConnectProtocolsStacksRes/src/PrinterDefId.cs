/*
 * Identifies a printer definition by manufacturer, model and print language, with value equality
 * over all three fields so instances can key dictionaries or sets. Serializers that honour
 * IgnoreDataMember skip the enum property and carry the language as an integer through
 * PrintLanguageValue.
 */
using System;
using System.Runtime.Serialization;
using Dratavo.PrintServer.Common.Definitions;

namespace Dratavo.Connect.Protocols.Stacks.Rest.Utilities;

public struct PrinterDefId : IEquatable<PrinterDefId>
{
    public PrinterDefId(string manufacturer, string model, PrinterLanguage printLanguage)
    {
        Manufacturer = manufacturer;
        Model = model;
        PrintLanguage = printLanguage;
    }

    public string Manufacturer { get; set; }
    public string Model { get; set; }

    [IgnoreDataMember]
    public PrinterLanguage PrintLanguage { get; set; }

    public int PrintLanguageValue
    {
        get => (int) PrintLanguage;
        // The cast does not check its input, so an integer matching no named PrinterLanguage
        // member is stored as is.
        set => PrintLanguage = (PrinterLanguage) value;
    }

    #region IEquatable<PrinterDefId>

    public bool Equals(PrinterDefId other)
    {
        // String == is ordinal and case-sensitive, so "HP" and "hp" differ, while two null names
        // count as equal.
        return Manufacturer == other.Manufacturer &&
               Model == other.Model &&
               PrintLanguage == other.PrintLanguage;
    }

    public override bool Equals(object obj)
    {
        if (obj is PrinterDefId other)
        {
            return Equals(other);
        }

        return false;
    }

    public override int GetHashCode()
    {
        return HashCode.Combine(Manufacturer, Model, PrintLanguage);
    }

    public override string ToString()
    {
        return $"Manufacturer={Manufacturer}, Model={Model}, PrintLanguage={PrintLanguage}";
    }

    #endregion
}

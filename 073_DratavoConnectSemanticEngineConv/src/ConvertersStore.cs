/*
 * Keeps the converters for one conversion engine in a dictionary keyed by each converter's Name.
 * The constructor seeds it with the built-in C# converters, and Python scripts that receive the
 * store as `store` can add more later. Registering a name that is already present replaces the
 * earlier entry, so an object added later under a built-in's name overrides it. Add and TryGet
 * fulfil the script-store contract and hand off to AddConverter and TryGetConverter, which do the
 * work.
 */
using Serilog;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Dratavo.Connect.SemanticEngine.Conversions;

public class ConvertersStore : IConvertersStore
{
    /// <summary>
    /// Label that SemanticScriptEngine puts into its log lines, for example "Can't load Converter
    /// &lt;path&gt;".
    /// </summary>
    public string Name => "Converter";

    /// <summary>
    /// Internal storage of converters
    /// </summary>
    private readonly Dictionary<string, IConverter> converters = new();

    /// <summary>
    /// The initializer runs inside the static constructor, so GetCurrentMethod().DeclaringType
    /// resolves to ConvertersStore and log events carry that type as their source context.
    /// </summary>
    private static readonly ILogger Log =
        Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType!);

    /// <summary>
    /// Because the constructor is internal, callers outside the assembly get a store only through
    /// ConversionEngine. Built-ins are registered here, before any script can load, so on a name
    /// clash a script's object replaces the built-in and not the other way round.
    /// </summary>
    internal ConvertersStore()
    {
        AddBuiltInConverters();
    }

    /// <summary>
    /// Entry point used by the script-store contract; it passes through AddConverter so the null
    /// check and logging are shared.
    /// </summary>
    public void Add(IConverter converter)
    {
        AddConverter(converter);
    }

    /// <summary>
    /// Same lookup as TryGetConverter, exposed under the name the script-store contract uses.
    /// </summary>
    public bool TryGet(string name, out IConverter? converter)
    {
        return TryGetConverter(name, out converter);
    }

    /// <summary>
    /// Returns the dictionary's live Values view rather than a snapshot. Converters added later
    /// appear in it, and adding one while a caller is enumerating makes that enumerator throw
    /// InvalidOperationException.
    /// </summary>
    public IEnumerable<IConverter> GetAll()
    {
        return converters.Values;
    }

    public void AddConverter(IConverter converter)
    {
        // Rejects null before Name is read, which would otherwise throw NullReferenceException.
        if (converter == null)
        {
            throw new ArgumentNullException(@"Null converter");
        }

        // Uses indexer assignment, not Dictionary.Add, so a duplicate name overwrites silently
        // instead of throwing ArgumentException. A converter whose Name is null makes the indexer
        // throw ArgumentNullException.
        converters[converter.Name] = converter;
        Log.Debug("Converter {ConverterName} is added to converters store", converter.Name);
    }

    public bool TryGetConverter(string name, out IConverter? converter)
    {
        // Lookup is exact, so "arraytolist" misses the entry registered as "ArrayToList". A null
        // name throws ArgumentNullException, and on a miss the out value is null and false is
        // returned.
        return converters.TryGetValue(name, out converter);
    }

    /// <summary>
    /// Each registration uses nameof, so the key is the bare class identifier without its
    /// namespace. Renaming a class therefore changes the name that scripts and callers must look
    /// up. Classes from the nested RangeClamps namespace are keyed by identifier alone, so
    /// identifiers must stay unique across namespaces or the later registration replaces the
    /// earlier one.
    /// </summary>
    private void AddBuiltInConverters()
    {
        // Every name in this method comes from a different class identifier, so no call here
        // overwrites another and the order of the calls does not affect lookups.
        AddConverter(
            new Converters.LinearConverionUnsignedByteTo0_1Float(nameof(
                                                                     Converters
                                                                         .LinearConverionUnsignedByteTo0_1Float)));
        AddConverter(
            new Converters.LinearConversiont0_1FloatToUnsignedByte(
                nameof(Converters.LinearConversiont0_1FloatToUnsignedByte)));
        AddConverter(new Converters.GetFirstElementFromArray(
                         nameof(Converters.GetFirstElementFromArray)));
        AddConverter(new Converters.GetSecondElementFromArray(
                         nameof(Converters.GetSecondElementFromArray)));
        AddConverter(new Converters.ArrayToList(nameof(Converters.ArrayToList)));
        AddConverter(new Converters.LinearConversion0_1FloatToUnsignedShort(
                         nameof(Converters.LinearConversion0_1FloatToUnsignedShort)));
        AddConverter(new Converters.LinearConversionUnsignedShortTo0_1Float(
                         nameof(Converters.LinearConversionUnsignedShortTo0_1Float)));
        AddConverter(new Converters.RGBtoPhillipsHueHue(
                         nameof(Converters.RGBtoPhillipsHueHue)));
        AddConverter(new Converters.RGBtoPhillipsHueSaturation(
                         nameof(Converters.RGBtoPhillipsHueSaturation)));
        AddConverter(new Converters.PhillipsHSVtoRGB(
                         nameof(Converters.PhillipsHSVtoRGB)));
        AddConverter(new Converters.KelvinToMired(
                         nameof(Converters.KelvinToMired)));
        AddConverter(new Converters.MiredToKelvin(
                         nameof(Converters.MiredToKelvin)));
        AddConverter(new Converters.From254To100(
                         nameof(Converters.From254To100)));
        AddConverter(new Converters.From65535To360(
                         nameof(Converters.From65535To360)));
        AddConverter(new Converters.PercentageNormalizedTo254(
                         nameof(Converters.PercentageNormalizedTo254)));
        AddConverter(new Converters.DegreesNormalizedTo65535(
                         nameof(Converters.DegreesNormalizedTo65535)));
        AddConverter(new Converters.DegreesNormalizedToFloat(
                         nameof(Converters.DegreesNormalizedToFloat)));
        AddConverter(new Converters.PercentageNormalizedToFloat(
                         nameof(Converters.PercentageNormalizedToFloat)));
        AddConverter(new Converters.MmToDots(
                         nameof(Converters.MmToDots)));
        AddConverter(new Converters.DotsPerInchToMm(
                         nameof(Converters.DotsPerInchToMm)));
        AddConverter(new Converters.MmToInch(nameof(Converters.MmToInch)));
        AddConverter(new Converters.MmToInchInt1To39(
                         nameof(Converters.MmToInchInt1To39)));
        AddConverter(new Converters.InchToMm(nameof(Converters.InchToMm)));
        AddConverter(new Converters.TempCtoF(
                         nameof(Converters.TempCtoF)));
        AddConverter(new Converters.TempFtoC(
                         nameof(Converters.TempFtoC)));
        AddConverter(new Converters.NoConversion(
                         nameof(Converters.NoConversion)));
        AddConverter(new Converters.KelvinToCelsius(nameof(Converters.KelvinToCelsius)));
        // Its Execute already returns text, so ExecuteFunction's ToString passes it through
        // unchanged; for example, "0" becomes "273.15".
        AddConverter(new Converters.CelsiusToKelvin(nameof(Converters.CelsiusToKelvin)));
        AddConverter(new Converters.TenthOfInchToMm(nameof(Converters.TenthOfInchToMm)));
        AddConverter(new Converters.MmToTenthOfInch(nameof(Converters.MmToTenthOfInch)));
        AddConverter(new Converters.HundredthOfInchToMm(nameof(Converters.HundredthOfInchToMm)));
        AddConverter(new Converters.MmToHundredthOfInch(nameof(Converters.MmToHundredthOfInch)));
        AddConverter(new Converters.PercentageNormalizedTo64(
            nameof(Converters.PercentageNormalizedTo64)));
        AddConverter(new Converters.From64To100(
            nameof(Converters.From64To100)));
        AddConverter(new Converters.MqttSimWifiAuthToGenericWifiAuth(
            nameof(Converters.MqttSimWifiAuthToGenericWifiAuth)));
        AddConverter(new Converters.SatoToGenSensType(
            nameof(Converters.SatoToGenSensType)));
        AddConverter(new Converters.SatoToGenPrintMode(
            nameof(Converters.SatoToGenPrintMode)));
        AddConverter(new Converters.GenToSatoSensType(
            nameof(Converters.GenToSatoSensType)));
        AddConverter(new Converters.GenToSatoPrintMode(
            nameof(Converters.GenToSatoPrintMode)));
        AddConverter(new Converters.GenToSatoDarkness(
            nameof(Converters.GenToSatoDarkness)));
        AddConverter(new Converters.HoneywellNetworkModeToGeneric(
            nameof(Converters.HoneywellNetworkModeToGeneric)));
        AddConverter(new Converters.GenericToHoneywellNetworkMode(
            nameof(Converters.GenericToHoneywellNetworkMode)));
        AddConverter(new Converters.PrintronixSensorTypeToGeneric(
            nameof(Converters.PrintronixSensorTypeToGeneric)));
        AddConverter(new Converters.GenericToPrintronixSensorType(
            nameof(Converters.GenericToPrintronixSensorType)));
        AddConverter(new Converters.PrintronixDarknessToPercent(
            nameof(Converters.PrintronixDarknessToPercent)));
        AddConverter(new Converters.PercentToPrintronixDarkness(
            nameof(Converters.PercentToPrintronixDarkness)));
        AddConverter(new Converters.DevConductorDarknessToPercent(
            nameof(Converters.DevConductorDarknessToPercent)));
        AddConverter(new Converters.PercentToDevConductorDarkness(
            nameof(Converters.PercentToDevConductorDarkness)));
        AddConverter(new Converters.TSCSensorTypeToGeneric(
            nameof(Converters.TSCSensorTypeToGeneric)));
        AddConverter(new Converters.GenericToTSCSensorType(
            nameof(Converters.GenericToTSCSensorType)));
        AddConverter(new Converters.TSCDarknessToPercent(
            nameof(Converters.TSCDarknessToPercent)));
        AddConverter(new Converters.PercentToTSCDarkness(
            nameof(Converters.PercentToTSCDarkness)));
        AddConverter(new Converters.EpsonDarknessToPercent(
            nameof(Converters.EpsonDarknessToPercent)));
        AddConverter(new Converters.PercentToEpsonDarkness(
            nameof(Converters.PercentToEpsonDarkness)));
        AddConverter(new Converters.ToshibaDarknessToPercent(
            nameof(Converters.ToshibaDarknessToPercent)));
        AddConverter(new Converters.PercentToToshibaDarkness(
            nameof(Converters.PercentToToshibaDarkness)));
        AddConverter(new Converters.ToshibaSensorTypeToGeneric(
            nameof(Converters.ToshibaSensorTypeToGeneric)));
        AddConverter(new Converters.GenericToToshibaSensorType(
            nameof(Converters.GenericToToshibaSensorType)));

        // Range-clamped variants
        AddConverter(new Converters.RangeClamps.MmToInchRange1To4(
            nameof(Converters.RangeClamps.MmToInchRange1To4)));
        // Stored as "MmToInchRange1To5", not under a RangeClamps-qualified name, because nameof
        // yields only the final identifier.
        AddConverter(new Converters.RangeClamps.MmToInchRange1To5(
            nameof(Converters.RangeClamps.MmToInchRange1To5)));
        AddConverter(new Converters.RangeClamps.MmToInchRange1To6(
            nameof(Converters.RangeClamps.MmToInchRange1To6)));
        AddConverter(new Converters.RangeClamps.MmToInchRange1To7(
            nameof(Converters.RangeClamps.MmToInchRange1To7)));
        AddConverter(new Converters.RangeClamps.MmToInchRange1To8(
            nameof(Converters.RangeClamps.MmToInchRange1To8)));
        AddConverter(new Converters.RangeClamps.MmToInchRange1To10(
            nameof(Converters.RangeClamps.MmToInchRange1To10)));
        AddConverter(new Converters.RangeClamps.MmToInchRange1To12(
            nameof(Converters.RangeClamps.MmToInchRange1To12)));
        AddConverter(new Converters.RangeClamps.MmToInchRange1To13(
            nameof(Converters.RangeClamps.MmToInchRange1To13)));
        AddConverter(new Converters.RangeClamps.MmToInchRange1To14(
            nameof(Converters.RangeClamps.MmToInchRange1To14)));
        AddConverter(new Converters.RangeClamps.MmToInchRange2To4(
            nameof(Converters.RangeClamps.MmToInchRange2To4)));
        AddConverter(new Converters.RangeClamps.MmToInchRange2To5(
            nameof(Converters.RangeClamps.MmToInchRange2To5)));
        AddConverter(new Converters.RangeClamps.MmToInchRange2To6(
            nameof(Converters.RangeClamps.MmToInchRange2To6)));
        AddConverter(new Converters.RangeClamps.MmToInchRange2To7(
            nameof(Converters.RangeClamps.MmToInchRange2To7)));
        AddConverter(new Converters.RangeClamps.MmToInchRange2To8(
            nameof(Converters.RangeClamps.MmToInchRange2To8)));
        AddConverter(new Converters.RangeClamps.MmToInchRange2To10(
            nameof(Converters.RangeClamps.MmToInchRange2To10)));
        AddConverter(new Converters.RangeClamps.MmToInchRange2To14(
            nameof(Converters.RangeClamps.MmToInchRange2To14)));
        AddConverter(new Converters.RangeClamps.MmToInchRange3To5(
            nameof(Converters.RangeClamps.MmToInchRange3To5)));
        AddConverter(new Converters.RangeClamps.MmToInchRange3To6(
            nameof(Converters.RangeClamps.MmToInchRange3To6)));
        AddConverter(new Converters.RangeClamps.MmToHalfInchRange1To5(
            nameof(Converters.RangeClamps.MmToHalfInchRange1To5)));
        AddConverter(new Converters.RangeClamps.NoConversionFloatRange25pt4To101pt6(
            nameof(Converters.RangeClamps.NoConversionFloatRange25pt4To101pt6)));
        AddConverter(new Converters.RangeClamps.NoConversionFloatRange25pt4To127(
            nameof(Converters.RangeClamps.NoConversionFloatRange25pt4To127)));
        AddConverter(new Converters.RangeClamps.NoConversionFloatRange25pt4To152pt4(
            nameof(Converters.RangeClamps.NoConversionFloatRange25pt4To152pt4)));
        AddConverter(new Converters.RangeClamps.NoConversionFloatRange25pt4To203pt2(
            nameof(Converters.RangeClamps.NoConversionFloatRange25pt4To203pt2)));
        AddConverter(new Converters.RangeClamps.NoConversionFloatRange38pt1To152pt4(
            nameof(Converters.RangeClamps.NoConversionFloatRange38pt1To152pt4)));
        AddConverter(new Converters.RangeClamps.NoConversionFloatRange50pt8To304pt8(
            nameof(Converters.RangeClamps.NoConversionFloatRange50pt8To304pt8)));
        AddConverter(new Converters.RangeClamps.NoConversionFloatRange50pt8To355pt6(
            nameof(Converters.RangeClamps.NoConversionFloatRange50pt8To355pt6)));
        AddConverter(new Converters.RangeClamps.NoConversionFloatRange50pt8To457pt2(
            nameof(Converters.RangeClamps.NoConversionFloatRange50pt8To457pt2)));

        // Registration returns to the main Converters namespace here. Its position after the
        // RangeClamps block has no effect on lookup because each key is distinct.
        AddConverter(new Converters.HoneywellDarknessToPercent(
            nameof(Converters.HoneywellDarknessToPercent)));
        AddConverter(new Converters.PercentToHoneywellDarkness(
            nameof(Converters.PercentToHoneywellDarkness)));
        AddConverter(new Converters.PercentToHoneywellDarknessFineTune(
            nameof(Converters.PercentToHoneywellDarknessFineTune)));
        AddConverter(new Converters.HoneywellSensorTypeToGeneric(
            nameof(Converters.HoneywellSensorTypeToGeneric)));
        AddConverter(new Converters.GenericToHoneywellSensorType(
            nameof(Converters.GenericToHoneywellSensorType)));
        // Keyed "BrotherToGenericIpAddressAssignment". Through ExecuteFunction, args ["dhcp"] give
        // "Auto", while ["LINK"] end up as null.
        AddConverter(new Converters.BrotherToGenericIpAddressAssignment(
            nameof(Converters.BrotherToGenericIpAddressAssignment)));
        AddConverter(new Converters.EpsonToGenericIpAddressAssignment(
            nameof(Converters.EpsonToGenericIpAddressAssignment)));
        AddConverter(new Converters.PrinterSimToGenericIpAddressAssignment(
            nameof(Converters.PrinterSimToGenericIpAddressAssignment)));
    }
}

/*
 * Holds converters by name for lookup. The constructor fills it with built-in converters, and
 * scripts or other callers add more through Add or AddConverter. Storage is one dictionary keyed
 * by Name with the default case-sensitive comparer, so adding under an existing name replaces the
 * earlier converter. Built-ins are registered during construction, so anything added later can
 * override a built-in by reusing its name. This includes a script converter loaded by
 * SemanticScriptEngine.
 */
using System;
using System.Collections.Generic;
using Serilog;
using Dratavo.IoT.SemanticEngine.Conversions.Converters;
using Dratavo.IoT.SemanticEngine.Conversions.Converters.RangeClamps;

namespace Dratavo.IoT.SemanticEngine.Conversions
{
    public class ConvertersStore : IConvertersStore, IScriptsStore<IConverter>
    {
        private static readonly ILogger Log = Serilog.Log.ForContext(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// One entry per name; lookups return the last converter added under that name.
        /// </summary>
        private readonly Dictionary<string, IConverter> converters = new Dictionary<string, IConverter>();

        /// <summary>
        /// Store label that SemanticScriptEngine puts into its load and error log messages.
        /// </summary>
        public string Name => "Converter";

        /// <summary>
        /// Internal, so code outside the assembly gets a store through ConversionEngine, whose
        /// constructors each create one.
        /// </summary>
        internal ConvertersStore()
        {
            // Runs on every construction, so each ConversionEngine, which makes its own store,
            // gets its own set of built-in instances.
            AddBuiltInConverters();
        }

        /// <summary>
        /// IScriptsStore member with exactly the behavior of AddConverter, including replacing an
        /// existing name.
        /// </summary>
        public void Add(IConverter converter) => AddConverter(converter);

        /// <summary>
        /// IScriptsStore form of TryGetConverter, with the same case-sensitive lookup.
        /// </summary>
        public bool TryGet(string name, out IConverter converter) => TryGetConverter(name, out converter);

        /// <summary>
        /// Returns the dictionary's live values view, not a copy. It reflects later additions, and
        /// adding while enumerating it throws InvalidOperationException.
        /// </summary>
        public IEnumerable<IConverter> GetAll() => converters.Values;

        public void AddConverter(IConverter converter)
        {
            // Checked before Name is read, so a null converter fails with ArgumentNullException
            // rather than a NullReferenceException.
            if (converter == null)
            {
                throw new ArgumentNullException("Null converter");
            }

            // The indexer inserts or overwrites without error, so a duplicate name silently
            // replaces the earlier converter. A null Name makes the dictionary throw
            // ArgumentNullException.
            converters[converter.Name] = converter;
            // Logged after the insert, so the message also appears when an existing entry was
            // replaced.
            Log.Debug("Converter {ConverterName} is added to converters store", converter.Name);
        }

        /// <summary>
        /// Returns false and sets converter to null when the name is absent. The match is exact and
        /// case-sensitive, and a null name makes the dictionary throw ArgumentNullException.
        /// </summary>
        public bool TryGetConverter(string name, out IConverter converter) =>
            converters.TryGetValue(name, out converter);

        /// <summary>
        /// Each built-in is registered under a literal string equal to its class name, and no two
        /// share a key, so registration order does not change the result. Renaming a class leaves
        /// its key as written here, and callers must use the keys exactly as spelled, character for
        /// character.
        /// </summary>
        private void AddBuiltInConverters()
        {
            // Registration happens inside the constructor, before the store reaches
            // ConversionEngine, so a freshly created store is never empty.
            AddConverter(new LinearConverionUnsignedByteTo0_1Float("LinearConverionUnsignedByteTo0_1Float"));

            AddConverter(new LinearConversiont0_1FloatToUnsignedByte("LinearConversiont0_1FloatToUnsignedByte"));

            AddConverter(new GetFirstElementFromArray("GetFirstElementFromArray"));

            AddConverter(new GetSecondElementFromArray("GetSecondElementFromArray"));

            AddConverter(new ArrayToList("ArrayToList"));

            AddConverter(new LinearConversion0_1FloatToUnsignedShort("LinearConversion0_1FloatToUnsignedShort"));

            AddConverter(new LinearConversionUnsignedShortTo0_1Float("LinearConversionUnsignedShortTo0_1Float"));

            AddConverter(new RGBtoPhillipsHueHue("RGBtoPhillipsHueHue"));

            AddConverter(new RGBtoPhillipsHueSaturation("RGBtoPhillipsHueSaturation"));

            // Every call goes through AddConverter, so each built-in also writes a debug log line
            // whenever a store is created.
            AddConverter(new PhillipsHSVtoRGB("PhillipsHSVtoRGB"));   
           
            AddConverter(new KelvinToMired("KelvinToMired"));

            AddConverter(new MiredToKelvin("MiredToKelvin"));

            AddConverter(new From254To100("From254To100"));

            AddConverter(new From65535To360("From65535To360"));

            AddConverter(new PercentageNormalizedTo254("PercentageNormalizedTo254"));

            AddConverter(new DegreesNormalizedTo65535("DegreesNormalizedTo65535"));

            AddConverter(new DegreesNormalizedToFloat("DegreesNormalizedToFloat"));

            AddConverter(new PercentageNormalizedToFloat("PercentageNormalizedToFloat"));

            AddConverter(new MmToDots("MmToDots"));

            AddConverter(new DotsPerInchToMm("DotsPerInchToMm"));

            AddConverter(new MmToInch("MmToInch"));

            AddConverter(new MmToInchInt1To39("MmToInchInt1To39"));

            AddConverter(new InchToMm("InchToMm"));

            AddConverter(new TempCtoF("TempCtoF"));

            AddConverter(new TempFtoC("TempFtoC"));

            AddConverter(new NoConversion("NoConversion"));

            AddConverter(new KelvinToCelsius("KelvinToCelsius"));

            AddConverter(new CelsiusToKelvin("CelsiusToKelvin"));

            AddConverter(new TenthOfInchToMm("TenthOfInchToMm"));

            AddConverter(new MmToTenthOfInch("MmToTenthOfInch"));

            AddConverter(new HundredthOfInchToMm("HundredthOfInchToMm"));

            AddConverter(new MmToHundredthOfInch("MmToHundredthOfInch"));

            AddConverter(new PercentageNormalizedTo64("PercentageNormalizedTo64"));

            AddConverter(new From64To100("From64To100"));

            AddConverter(new MqttSimWifiAuthToGenericWifiAuth("MqttSimWifiAuthToGenericWifiAuth"));

            AddConverter(new SatoToGenSensType("SatoToGenSensType"));

            AddConverter(new SatoToGenPrintMode("SatoToGenPrintMode"));
            AddConverter(new GenToSatoSensType("GenToSatoSensType"));

            AddConverter(new GenToSatoPrintMode("GenToSatoPrintMode"));

            AddConverter(new GenToSatoDarkness("GenToSatoDarkness"));

            AddConverter(new HoneywellNetworkModeToGeneric("HoneywellNetworkModeToGeneric"));

            AddConverter(new GenericToHoneywellNetworkMode("GenericToHoneywellNetworkMode"));

            AddConverter(new PrintronixSensorTypeToGeneric("PrintronixSensorTypeToGeneric"));

            AddConverter(new GenericToPrintronixSensorType("GenericToPrintronixSensorType"));

            AddConverter(new PrintronixDarknessToPercent("PrintronixDarknessToPercent"));

            AddConverter(new PercentToPrintronixDarkness("PercentToPrintronixDarkness"));

            AddConverter(new DevConductorDarknessToPercent("DevConductorDarknessToPercent"));

            AddConverter(new PercentToDevConductorDarkness("PercentToDevConductorDarkness"));

            AddConverter(new TSCSensorTypeToGeneric("TSCSensorTypeToGeneric"));

            AddConverter(new GenericToTSCSensorType("GenericToTSCSensorType"));

            AddConverter(new TSCDarknessToPercent("TSCDarknessToPercent"));

            AddConverter(new PercentToTSCDarkness("PercentToTSCDarkness"));

            AddConverter(new EpsonDarknessToPercent("EpsonDarknessToPercent"));

            AddConverter(new PercentToEpsonDarkness("PercentToEpsonDarkness"));

            AddConverter(new ToshibaDarknessToPercent("ToshibaDarknessToPercent"));

            AddConverter(new PercentToToshibaDarkness("PercentToToshibaDarkness"));

            AddConverter(new ToshibaSensorTypeToGeneric("ToshibaSensorTypeToGeneric"));

            AddConverter(new GenericToToshibaSensorType("GenericToToshibaSensorType"));

            // Each range variant is a separate class with its own key, and its constructor takes
            // only a name. A new range therefore needs a new class and a new line here.
            AddConverter(new MmToInchRange1To4("MmToInchRange1To4"));

            AddConverter(new MmToInchRange1To5("MmToInchRange1To5"));

            AddConverter(new MmToInchRange1To6("MmToInchRange1To6"));

            AddConverter(new MmToInchRange1To7("MmToInchRange1To7"));

            AddConverter(new MmToInchRange1To8("MmToInchRange1To8"));

            AddConverter(new MmToInchRange1To10("MmToInchRange1To10"));

            AddConverter(new MmToInchRange1To12("MmToInchRange1To12"));

            AddConverter(new MmToInchRange1To13("MmToInchRange1To13"));

            AddConverter(new MmToInchRange1To14("MmToInchRange1To14"));

            AddConverter(new MmToInchRange2To4("MmToInchRange2To4"));

            AddConverter(new MmToInchRange2To5("MmToInchRange2To5"));

            AddConverter(new MmToInchRange2To6("MmToInchRange2To6"));

            AddConverter(new MmToInchRange2To7("MmToInchRange2To7"));

            AddConverter(new MmToInchRange2To8("MmToInchRange2To8"));

            AddConverter(new MmToInchRange2To10("MmToInchRange2To10"));

            AddConverter(new MmToInchRange2To14("MmToInchRange2To14"));

            AddConverter(new MmToInchRange3To5("MmToInchRange3To5"));

            AddConverter(new MmToInchRange3To6("MmToInchRange3To6"));

            AddConverter(new MmToHalfInchRange1To5("MmToHalfInchRange1To5"));

            // The numbers in these keys are part of the class names and are not passed as
            // arguments, so the ranges are fixed inside each class.
            AddConverter(new NoConversionFloatRange25pt4To101pt6("NoConversionFloatRange25pt4To101pt6"));

            AddConverter(new NoConversionFloatRange25pt4To127("NoConversionFloatRange25pt4To127"));

            AddConverter(new NoConversionFloatRange25pt4To152pt4("NoConversionFloatRange25pt4To152pt4"));

            AddConverter(new NoConversionFloatRange25pt4To203pt2("NoConversionFloatRange25pt4To203pt2"));

            AddConverter(new NoConversionFloatRange38pt1To152pt4("NoConversionFloatRange38pt1To152pt4"));

            AddConverter(new NoConversionFloatRange50pt8To304pt8("NoConversionFloatRange50pt8To304pt8"));

            AddConverter(new NoConversionFloatRange50pt8To355pt6("NoConversionFloatRange50pt8To355pt6"));

            AddConverter(new NoConversionFloatRange50pt8To457pt2("NoConversionFloatRange50pt8To457pt2"));
        
            AddConverter(new HoneywellDarknessToPercent("HoneywellDarknessToPercent"));

            AddConverter(new PercentToHoneywellDarkness("PercentToHoneywellDarkness"));

            AddConverter(new PercentToHoneywellDarknessFineTune("PercentToHoneywellDarknessFineTune"));

            AddConverter(new HoneywellSensorTypeToGeneric("HoneywellSensorTypeToGeneric"));

            AddConverter(new GenericToHoneywellSensorType("GenericToHoneywellSensorType"));

            AddConverter(new BrotherToGenericIpAddressAssignment("BrotherToGenericIpAddressAssignment"));

            AddConverter(new EpsonToGenericIpAddressAssignment("EpsonToGenericIpAddressAssignment"));

            // Last registration; after construction, only explicit Add or AddConverter calls, from
            // callers or scripts, add further converters.
            AddConverter(new PrinterSimToGenericIpAddressAssignment("PrinterSimToGenericIpAddressAssignment"));

        }
    }
}

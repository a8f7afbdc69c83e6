/*
 * Tests the semantic engine from model loading through value conversion. A thermometer model that
 * includes a generic device is loaded, and raw values are converted by the built-in TempCtoF
 * converter and a Python converter script. Other tests break the model text in one place and
 * expect loading to fail with nothing registered. Further tests check condition expressions, enum
 * labels and a millimetre converter directly, and repeat dotted-number cases under a culture whose
 * decimal separator is a comma. The culture tests restore CurrentCulture in finally so that later
 * tests on the same thread see the original culture.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dratavo.Connect.Common;
using Dratavo.Connect.SemanticEngine;
using Dratavo.Connect.SemanticEngine.Parser;
using Xunit;

namespace Dratavo.Connect.SemanticEngine.Tests
{
    public class SemanticEngineTests
    {
        /// <summary>
        /// Test data files are expected in a Data folder beside the test assembly.
        /// </summary>
        private static string DataFile(string name) => Path.Combine(AppContext.BaseDirectory, "Data", name);

        /// <summary>
        /// Inlines the included file by hand for the string loaders: the text of
        /// generic-thermometer.xml after its first ?&gt; (its XML declaration) replaces the
        /// xi:include element.
        /// </summary>
        private static string ModelXml => File.ReadAllText(DataFile("thermometers.xml"))
            .Replace("<xi:include href=\"generic-thermometer.xml\"/>",
                     File.ReadAllText(DataFile("generic-thermometer.xml")).Split("?>")[1]);

        /// <summary>
        /// Requests conversion of the two ModelX data points with the given values and copies the
        /// result into a dictionary keyed by the converted data point ids.
        /// </summary>
        private static Dictionary<string, string> Convert(ISemanticEngine engine, string tempC, string raw) =>
            engine.ExecutePropertyConversions("ModelX", ["mx#tempC", "mx#raw"],
                                              new Dictionary<string, string> { ["mx#tempC"] = tempC, ["mx#raw"] = raw })
                  .ToDictionary(a => a.Key, a => a.Value);

        [Fact]
        public void LoadedModelConvertsRawValuesThroughUnitAndPythonConverters()
        {
            var engine = SemanticEngineFactory.CreateSemanticEngine();
            Assert.True(engine.LoadConverter(DataFile("raw_to_percent.py")));

            // The abstract device comes in through xi:include.
            Assert.True(engine.TryLoadSemanticModelsFromXmlFile(DataFile("thermometers.xml")));

            // 37 goes through TempCtoF as 37 × 9 / 5 + 32 = 98.6; 51 goes through the Python
            // RawToPercent script.
            var converted = Convert(engine, "37", "51");
            Assert.Equal("98.6", converted["gen#tempF"]);   // built-in TempCtoF
            Assert.Equal("20.0", converted["gen#level"]);   // Python RawToPercent
            Assert.Contains("Generic", engine.GetAllAncestorEntities("ModelX").Select(e => e.Id));
        }

        [Fact]
        public void ValueAConverterCannotReadConvertsToNull()
        {
            var engine = SemanticEngineFactory.CreateSemanticEngine();
            engine.LoadConverter(DataFile("raw_to_percent.py"));
            Assert.True(engine.TryLoadSemanticModelsFromXmlString(ModelXml));

            // Neither value parses as a number, so each converted entry is present but null, and
            // no exception is thrown.
            var converted = Convert(engine, "warm", "full");
            Assert.Null(converted["gen#tempF"]);
            Assert.Null(converted["gen#level"]);
        }

        [Fact]
        public void BrokenModelGivesTheParserError()
        {
            // The error message asserted below comes from XML deserialization, which rejects maybe
            // as the writable value.
            string broken = ModelXml.Replace("<DataPoint id=\"raw\"", "<DataPoint id=\"raw\" writable=\"maybe\"");

            // Domain.Deserialize reports failure through its return value and the out exception,
            // and the domain comes back null.
            Assert.False(Domain.Deserialize(broken, out var domain, out var exception));
            Assert.Null(domain);
            Assert.Contains("There is an error in XML document", exception.Message);
            Assert.False(SemanticEngineFactory.CreateSemanticEngine().TryLoadSemanticModelsFromXmlString(broken));
        }

        /// <summary>
        /// In the third case a byte holds 0 to 255, so a range whose max is 300 cannot fit the
        /// type.
        /// </summary>
        [Theory]
        [InlineData("toDataPointId=\"gen#tempF\"", "toDataPointId=\"gen#missing\"")] // conversion to an unknown data point
        [InlineData("function=\"TempCtoF\"", "function=\"NoSuchConverter\"")] // converter no store holds
        [InlineData("<SimpleType type=\"integer\"/>",
                    "<SimpleType type=\"byte\"><Constraint><Range min=\"0\" max=\"300\"/></Constraint></SimpleType>")] // range wider than the type
        public void InvalidModelIsNotLoaded(string from, string to)
        {
            // The Python converter is loaded so that each case fails only because of the one
            // replaced piece of text.
            var engine = SemanticEngineFactory.CreateSemanticEngine();
            engine.LoadConverter(DataFile("raw_to_percent.py"));

            Assert.False(engine.TryLoadSemanticModelsFromXmlString(ModelXml.Replace(from, to)));
            // After a failed load, no ModelX entity can be found, so a rejected model leaves
            // nothing registered.
            Assert.Null(engine.GetSemanticEntity("ModelX"));
        }

        [Fact]
        public void ConditionExpressionsAreCheckedWithoutThrowing()
        {
            // A data point compared with a quoted string is a valid condition.
            Assert.True(LogicalExpressionEvaluator.IsValidExpression("mx#mode == 'eco'"));
            // An expression cut off after an operator is refused, not thrown on.
            Assert.False(LogicalExpressionEvaluator.TryEvaluateExpression("true &", out _));
            // A comparison with no right operand is also refused without throwing.
            Assert.False(LogicalExpressionEvaluator.TryEvaluateExpression("1 <", out _));
        }

        [Fact]
        public void EnumWithSomeValuesUnlabelledKeepsOneLabelPerValue()
        {
            // Value 1 has a label and value 0 has none.
            var enumeration = new Dratavo.Connect.Common.Definitions.DataTypes.Enumeration
            {
                Value = ["0", "1"],
                Label = [new Dratavo.Connect.Common.Definitions.DataTypes.EnumerationLabel { enumValue = "1", labelValue = "On" }],
            };

            var constraint = new Dratavo.Connect.SemanticEngine.Models.Data.SimpleTypeEnumConstraint(enumeration);

            // AvailableLabels lines up with Value by position: null for 0 and On for 1.
            Assert.Equal(new string[] { null, "On" }, constraint.AvailableLabels);
        }

        [Fact]
        public void DotsAtAResolutionConvertToMillimetres()
        {
            var engine = new Dratavo.Connect.SemanticEngine.Conversions.ConversionEngine();
            // The arguments are the dot count and then the resolution; 2 inches × 25.4 mm per inch
            // gives the expected 50.8.
            Assert.True(engine.TryGetConverter("DotsPerInchToMm", out var converter));

            // 600 dots at 300 dpi are 2 inches.
            Assert.Equal("50.8", engine.ExecuteFunction(converter, ["600", "300"]));
        }

        [Fact]
        public void DottedValueConvertsAlikeUnderACommaDecimalCulture()
        {
            var engine = new Dratavo.Connect.SemanticEngine.Conversions.ConversionEngine();
            Assert.True(engine.TryGetConverter("TempCtoF", out var converter));
            var culture = System.Globalization.CultureInfo.CurrentCulture;
            // Under de-DE a comma is the decimal separator, so 37.5 must be read with a dot for
            // the expected 37.5 × 1.8 + 32 = 99.5.
            System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                Assert.Equal("99.5", engine.ExecuteFunction(converter, ["37.5"]));
            }
            finally
            {
                System.Globalization.CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void DottedRangeConditionFitsItsItemRangeUnderACommaDecimalCulture()
        {
            var condition = new Dratavo.Connect.Common.Definitions.DataTypes.Condition
            {
                Range = new Dratavo.Connect.Common.Definitions.DataTypes.Range { min = "0.5", max = "1.5" },
            };
            var item = new Dratavo.Connect.Common.Definitions.DataTypes.Range { min = "0", max = "10" };
            var culture = System.Globalization.CultureInfo.CurrentCulture;
            System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                // The range 0.5 to 1.5 lies inside 0 to 10 only if both bounds are read with a dot
                // as the decimal point.
                Assert.True(condition.ValidateRangeEnumerationBounds(item));
            }
            finally
            {
                System.Globalization.CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void DottedRangeConstraintsLoadUnderACommaDecimalCulture()
        {
            // Adds dotted range bounds: 9.5 to 40 on the float, and 0 to 100.0 on a byte, which
            // fits the byte's 0 to 255 only when 100.0 is read as one hundred.
            string model = ModelXml
                .Replace("<SimpleType type=\"float\"/>",
                         "<SimpleType type=\"float\"><Constraint><Range min=\"9.5\" max=\"40\"/></Constraint></SimpleType>")
                .Replace("<SimpleType type=\"integer\"/>",
                         "<SimpleType type=\"byte\"><Constraint><Range min=\"0\" max=\"100.0\"/></Constraint></SimpleType>");
            var engine = SemanticEngineFactory.CreateSemanticEngine();
            engine.LoadConverter(DataFile("raw_to_percent.py"));
            var culture = System.Globalization.CultureInfo.CurrentCulture;
            System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                Assert.True(engine.TryLoadSemanticModelsFromXmlString(model));
            }
            finally
            {
                System.Globalization.CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void ConverterScriptThatImportsOsIsRefused()
        {
            var engine = SemanticEngineFactory.CreateSemanticEngine();
            // escape.py imports os, and LoadConverter returns false instead of loading it.
            Assert.False(engine.LoadConverter(DataFile("escape.py")));
        }

        [Fact]
        public void DottedImportOfGenericCollectionsBindsOnlyThatNamespace()
        {
            var engine = SemanticEngineFactory.CreateSemanticEngine();
            // The two scripts differ in what they import: the first is accepted and the second
            // refused.
            Assert.True(engine.LoadConverter(DataFile("dotted_import.py")));
            Assert.False(engine.LoadConverter(DataFile("dotted_import_io.py")));
        }
    }
}

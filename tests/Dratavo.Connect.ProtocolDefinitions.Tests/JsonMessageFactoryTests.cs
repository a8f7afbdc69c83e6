/*
 * Checks that the JSON template built for a message with a dictionary data point names its entries
 * after the declared key and value data types. The test adds a tray dictionary to the sample
 * printer model and protocol read from the Data folder, loads and validates both with a semantic
 * engine, and builds templates from every message of the protocol domain.
 */
using System;
using System.IO;
using System.Linq;
using Dratavo.Connect.ProtocolDefinitions.Loader;
using Dratavo.Connect.ProtocolDefinitions.Parser;
using Dratavo.Connect.SemanticEngine;
using Xunit;

namespace Dratavo.Connect.ProtocolDefinitions.Tests
{
    public class JsonMessageFactoryTests
    {
        /// <summary>
        /// Reads sample files from the Data folder beside the test assembly.
        /// </summary>
        private static string Data(string name) => File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Data", name));

        [Fact]
        public void DictionaryDataPointTemplateNamesItsKeyAfterTheKeyType()
        {
            // The printer gets a data point holding the level of each tray, keyed by tray name.
            var model = Data("printer-model.xml").Replace("</Data>", """
                <DataPoint id="trays" name="Tray levels">
                  <DataType><Dict>
                    <Key><DataType name="tray"><SimpleType type="string"/></DataType></Key>
                    <Value><DataType name="level"><SimpleType type="integer"/></DataType></Value>
                  </Dict></DataType>
                </DataPoint>
                </Data>
                """);
            // The changed model must load before the protocol can refer to the new data point.
            var engine = SemanticEngineFactory.CreateSemanticEngine();
            Assert.True(engine.TryLoadSemanticModelsFromXmlString(model));
            var protocol = new Protocol();
            // Adds a reference to the trays data point next to the existing serial reference.
            var xml = Data("printer-protocol.xml").Replace("""<DataPointReference id="serial" path="info#serial" />""", """<DataPointReference id="serial" path="info#serial" /><DataPointReference id="trays" path="info#trays" />""");
            // Both loading and validation must succeed, or no template would be built.
            Assert.True(protocol.Load(engine, "printer-protocol.xml", xml) && protocol.ValidateProtocol(engine, (Domain)protocol.ProtocolDomain));

            var messages = new JsonMessageFactory();
            messages.Build(protocol.ProtocolDomain.AllMessages);

            Assert.True(messages.TryGetMessageCopy("Status", out var template));
            // The trays entry holds properties named tray then level, taken from the key and value
            // DataType names.
            Assert.Equal(["tray", "level"], template["trays"]!.AsObject().Select(p => p.Key));
        }
    }
}

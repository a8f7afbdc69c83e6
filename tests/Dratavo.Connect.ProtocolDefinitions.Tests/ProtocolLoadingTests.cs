using System;
using System.IO;
using System.Linq;
using Dratavo.Connect.Common.Definitions.DataTypes;
using Dratavo.Connect.ProtocolDefinitions.Loader;
using Dratavo.Connect.ProtocolDefinitions.Parser;
using Dratavo.Connect.SemanticEngine;
using Xunit;

namespace Dratavo.Connect.ProtocolDefinitions.Tests
{
    public class ProtocolLoadingTests
    {
        /// <summary>
        /// The data files must be copied to the test output folder under Data.
        /// </summary>
        private static string Data(string name) => File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Data", name));

        /// <summary>
        /// Each call builds a fresh engine with the printer semantic model, so tests share no
        /// loaded state.
        /// </summary>
        private static ISemanticEngine Engine()
        {
            var engine = SemanticEngineFactory.CreateSemanticEngine();
            Assert.True(engine.TryLoadSemanticModelsFromXmlString(Data("printer-model.xml")));
            return engine;
        }

        private static bool TryLoad(string xml, out Protocol protocol)
        {
            var engine = Engine();
            protocol = new Protocol();
            // Load alone is not enough: ValidateProtocol checks the definition against the
            // semantic model, and both must pass.
            return protocol.Load(engine, "printer-protocol.xml", xml) && protocol.ValidateProtocol(engine, (Domain)protocol.ProtocolDomain);
        }

        [Fact]
        public void DefinitionLoadsIntoProfilesActionsAndDataPoints()
        {
            Assert.True(TryLoad(Data("printer-protocol.xml"), out var protocol));
            Assert.Equal(("test-protocol", "Test protocol"), (protocol.Id, protocol.Name));

            // The protocol's own action takes its input from the send message's user assignment.
            var rebootAll = protocol.ProtocolProfile.Actions["RebootAll"];
            var delay = rebootAll.Inputs["delaySeconds"];
            Assert.Equal(PropertyType.integer, delay.Type.Type);
            // DefaultValue is a list, so a single default comes as a one-element array.
            Assert.Equal(["5"], delay.Type.DefaultValue);

            // The device profile is built from the semantic model of the device with the same id.
            Assert.True(protocol.TryGetDeviceProfile("Printer", out var profile));
            Assert.Equal(["ZT410"], profile.ApiTypeIds);
            Assert.Equal(PropertyType.@string, profile.Properties["info#serial"].Type.Type);
            Assert.Contains("info#reboot", profile.Actions.Keys);

            // The status message carries the serial data point.
            var status = protocol.ProtocolDomain.AllMessages.Single(m => m.id == "Status");
            Assert.Equal("info#serial", status.Datapoints["serial"].Reference.Id);
            // The message factory must produce a JSON template that holds the data point's field.
            var messages = new JsonMessageFactory();
            messages.Build(protocol.ProtocolDomain.AllMessages);
            Assert.True(messages.TryGetMessageCopy("Status", out var template));
            Assert.True(template.ContainsKey("serial"));
        }

        [Theory]
        [InlineData("path=\"info#serial\"", "path=\"info#missing\"")] // data point the semantic model lacks
        [InlineData("semanticid=\"info#reboot\"", "semanticid=\"info#shutdown\"")] // operation the semantic model lacks
        [InlineData("<Transaction trid=\"RebootAll\" />", "<Transaction trid=\"RebootPrinter\" />")] // protocol transaction reading device data
        [InlineData("path=\"delay\"", "path=\"pause\"")] // user assignment to a field the message lacks
        [InlineData("<Terminate success=\"true\" />", "<GoToBlock blockId=\"nowhere\" />")] // jump to an unknown block
        public void InconsistentDefinitionIsNotValidated(string from, string to)
        {
            // Each substitution breaks a single cross-reference, and that alone must fail the
            // protocol.
            Assert.False(TryLoad(Data("printer-protocol.xml").Replace(from, to), out var protocol));
            // A rejected protocol must not expose a device profile.
            Assert.False(protocol.TryGetDeviceProfile("Printer", out _));
        }

        [Fact]
        public void BrokenDefinitionGivesTheParserError()
        {
            // An unknown element inside Transactions breaks deserialization of the whole document.
            var broken = Data("printer-protocol.xml").Replace("<Transactions>", "<Transactions>\n<Oops>");

            Assert.False(Domain.Deserialize(broken, out var domain, out var exception));
            Assert.Null(domain);
            Assert.Contains("There is an error in XML document", exception.Message);
            // Protocol.Load must fail on the same text, not only the static deserializer.
            Assert.False(new Protocol().Load(Engine(), "broken.xml", broken));
        }
    }
}

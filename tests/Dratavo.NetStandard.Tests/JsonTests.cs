using System;
using System.IO;
using System.Text;
using Dratavo.NetStandard.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Dratavo.NetStandard.Tests
{
    public class JsonTests
    {
        [Fact]
        public void ModifyJsonFile_SetsValuesOnPaths_AndSavesFile()
        {
            var path = Path.GetTempFileName();
            try
            {
                File.WriteAllText(path, "{\"a\":{\"x\":1,\"keep\":true}}");

                // The path "a:b:c" creates the missing b and c objects. Existing siblings such as
                // "keep" survive.
                JsonModificationUtils.ModifyJsonFile(path, b => b
                    .UpdateValueWithPath("v", "a:b:c")
                    .UpdateValue(5, "a", "x"));

                var json = JObject.Parse(File.ReadAllText(path));
                Assert.Equal("v", (string)json["a"]["b"]["c"]);
                Assert.Equal(5, (int)json["a"]["x"]);
                Assert.True((bool)json["a"]["keep"]);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void UpdateValueWithPath_TrimsSegmentsAndDropsEmptyOnes()
        {
            var json = new JObject();
            // " a // b " splits into "a", an empty segment and "b". The empty segment is dropped
            // and the spaces are trimmed.
            new JsonModificationBuilder().UpdateValueWithPath((o, n) => o[n] = 7, " a // b ", '/').ApplyModifications(json);
            Assert.Equal(7, (int)json["a"]["b"]);
        }

        [Fact]
        public void ApplyModifications_StopsAtNonObjectSegment_KeepingEarlierChanges()
        {
            var json = JObject.Parse("{\"a\":[1]}");
            // "a" is an array, so walking on to "b" throws. Modifications apply in order, so
            // "done" is already set and stays set.
            var builder = new JsonModificationBuilder().UpdateValue("first", "done").UpdateValue("x", "a", "b");

            Assert.Throws<InvalidOperationException>(() => builder.ApplyModifications(json));
            Assert.Equal("first", (string)json["done"]);
        }

        [Fact]
        public void JsonBinarySerializer_RoundTripsThroughChosenEncoding()
        {
            var serializer = new JsonBinarySerializer(Encoding.Unicode);
            var bytes = serializer.Serialize(new Item { Name = "Zoë", Count = 3 });

            // Encoding.Unicode is UTF-16, and decoding with the same encoding gives back the JSON,
            // with properties in declaration order.
            Assert.Equal("{\"Name\":\"Zoë\",\"Count\":3}", Encoding.Unicode.GetString(bytes));
            var item = (Item)serializer.Deserialize(typeof(Item), bytes);
            Assert.Equal(("Zoë", 3), (item.Name, item.Count));
        }

        [Fact]
        public void JsonBinarySerializer_NullStaysNull_ButTypeIsRequired()
        {
            // Null in gives null out in both directions, but a missing target type throws.
            var serializer = new JsonBinarySerializer();
            Assert.Null(serializer.Serialize(null));
            Assert.Null(serializer.Deserialize(typeof(Item), null));
            Assert.Throws<ArgumentNullException>(() => serializer.Deserialize(null, new byte[0]));
        }

        public sealed class Item
        {
            public string Name { get; set; }
            public int Count { get; set; }
        }
    }
}

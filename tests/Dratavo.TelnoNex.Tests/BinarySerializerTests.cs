using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using Dratavo.Comm.Protocol;
using Dratavo.TelnoNex.DataTypes;
using Dratavo.TelnoNex.DataTypes.Messages;
using Dratavo.TelnoNex.DataTypes.Serialization;
using Xunit;

namespace Dratavo.TelnoNex.Tests
{
    /// <summary>
    /// Shape and Circle form the registered hierarchy for the polymorphic tests.
    /// </summary>
    public class Shape
    {
        public int Id { get; set; }
    }

    public class Circle : Shape
    {
        public double Radius { get; set; }
    }

    /// <summary>
    /// Square is unrelated to Shape but has a name as long as "Circle", six characters, so it can
    /// be swapped into a serialized stream.
    /// </summary>
    public class Square
    {
        public int Id { get; set; }
    }

    public class BinarySerializerTests
    {
        [Fact]
        public void Remote_call_with_binary_payload_comes_back_equal()
        {
            var info = new FileRedirectInfo { Url = "https://files/x", FileName = "a.txt", Upload = true };
            // The parameters mix a class, a two-part and a four-part Version, and an int, all sent
            // as a binary payload.
            var sent = new RemoteCallMsg("Files.Redirect", new object[] { info, new Version(2, 5), new Version(1, 2, 3, 0), 7 }) { BinaryPayload = true };

            using var wire = sent.Serialize();
            // Rewind so Deserialize reads from the start of what was written.
            wire.Position = 0;
            var received = new RemoteCallMsg();
            received.Deserialize(wire);
            // The expected types are given in the order the parameters were sent.
            var parameters = received.GetParameters(new[] { typeof(FileRedirectInfo), typeof(Version), typeof(Version), typeof(int) });

            Assert.Equal("Files.Redirect", received.CallId);
            var copy = Assert.IsType<FileRedirectInfo>(parameters[0]);
            Assert.Equal((info.Url, info.FileName, info.Upload), (copy.Url, copy.FileName, copy.Upload));
            Assert.Equal(new Version(2, 5), parameters[1]);
            // Version(1,2,3,0) is not equal to Version(1,2,3), so this checks that a zero revision
            // survives as a fourth part.
            Assert.Equal(new Version(1, 2, 3, 0), parameters[2]);
            Assert.Equal(7, parameters[3]);
        }

        [Fact]
        public void Polymorphic_type_is_named_in_the_stream_and_unknown_names_are_refused()
        {
            // Registration is static and global, so it is cleared in finally to keep it from
            // leaking into other tests.
            DratavoBinarySerializer.RegisterPolymorphicType(typeof(Shape));
            try
            {
                using var writer = new DratavoStreamWriter();
                // The declared type is Shape but the value is a Circle, so the stream must name
                // the runtime type.
                DratavoBinarySerializer.Serialize<Shape>(writer, new Circle { Id = 3, Radius = 1.5 });
                var bytes = ((MemoryStream)writer.BaseStream).ToArray();

                var copy = Assert.IsType<Circle>(Read(bytes));
                Assert.Equal((3, 1.5), (copy.Id, copy.Radius));

                // A name matching no type gives "Unknown target type". A real type that does not
                // derive from Shape gives "is not a".
                var error = Assert.Throws<SerializationException>(() => Read(Rename(bytes, "Circle", "Cirque")));
                Assert.Contains("Unknown target type", error.Message);
                error = Assert.Throws<SerializationException>(() => Read(Rename(bytes, "Circle", "Square")));
                Assert.Contains("is not a", error.Message);
            }
            finally
            {
                DratavoBinarySerializer.ClearAll();
            }
        }

        [Fact]
        public void Remote_call_with_json_payload_keeps_derived_items_of_a_list_parameter()
        {
            // The flag is static, so it is reset in finally for the other tests.
            ServiceChannelFactory.AutoSupportPolymorphicTypes = true;
            try
            {
                var sent = new RemoteCallMsg("Shapes.Draw", new List<Shape> { new Circle { Id = 4, Radius = 2.5 } });

                using var wire = sent.Serialize();
                wire.Position = 0;
                var received = new RemoteCallMsg();
                received.Deserialize(wire);
                var shapes = received.GetParameter<List<Shape>>(0);

                var circle = Assert.IsType<Circle>(Assert.Single(shapes));
                Assert.Equal((4, 2.5), (circle.Id, circle.Radius));
            }
            finally
            {
                ServiceChannelFactory.AutoSupportPolymorphicTypes = false;
            }
        }

        [Fact]
        public void Stack_comes_back_with_the_same_top()
        {
            // The constructor pushes in array order, so "top" ends up on top.
            var stack = new Stack<string>(new[] { "bottom", "middle", "top" });
            using var writer = new DratavoStreamWriter();
            DratavoBinarySerializer.Serialize(writer, stack);

            using var reader = new DratavoStreamReader(new MemoryStream(((MemoryStream)writer.BaseStream).ToArray()));
            var copy = DratavoBinarySerializer.Deserialize<Stack<string>>(reader);

            // Enumerating a stack yields the top first, so rebuilding it by pushing in that order
            // would reverse it. This assert catches that.
            Assert.Equal(new[] { "top", "middle", "bottom" }, copy.ToArray());
        }

        private static Shape Read(byte[] bytes)
        {
            using var reader = new DratavoStreamReader(new MemoryStream(bytes));
            return DratavoBinarySerializer.Deserialize<Shape>(reader);
        }

        // Type names travel as UTF-16 text; swaps the first occurrence of one class name for another of the same length.
        private static byte[] Rename(byte[] bytes, string from, string to)
        {
            // In hex each byte is two digits, so each UTF-16 character is four. "Circle" takes 6 ×
            // 4 = 24 digits, which is why from.Length * 4 digits are removed.
            var hex = Convert.ToHexString(bytes);
            var at = hex.IndexOf(Convert.ToHexString(Encoding.Unicode.GetBytes(from)), StringComparison.Ordinal);
            return Convert.FromHexString(hex.Remove(at, from.Length * 4).Insert(at, Convert.ToHexString(Encoding.Unicode.GetBytes(to))));
        }
    }
}

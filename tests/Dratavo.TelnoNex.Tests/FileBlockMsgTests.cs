using Dratavo.TelnoNex.DataTypes.Messages;
using Xunit;

namespace Dratavo.TelnoNex.Tests
{
    public class FileBlockMsgTests
    {
        [Fact]
        public void Successful_response_carries_the_block_data()
        {
            // A response with a nonzero offset, so the offset must survive the round trip and not
            // be rebuilt as zero.
            var sent = new FileBlockMsg { IsResponse = true, FileName = @"\Packages\app.pkg", FileOffset = 4096 };
            // FileData is a writable stream that the block's bytes go into before sending.
            sent.FileData.Write(new byte[] { 1, 2, 3, 4, 5 }, 0, 5);

            using var wire = sent.Serialize();
            wire.Position = 0;
            var received = new FileBlockMsg();
            received.Deserialize(wire);

            Assert.Equal((@"\Packages\app.pkg", 4096), (received.FileName, received.FileOffset));
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5 }, received.FileData.ToArray());
        }
    }
}

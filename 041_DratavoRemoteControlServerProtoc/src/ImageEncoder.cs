using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using WIC = System.Windows.Media.Imaging;

namespace Dratavo.RemoteControl.Server.Protocol
{
    /// <summary>
    /// Turns one raw screen chunk into PNG bytes. The depth selects the pixel format, and rows are
    /// taken as tightly packed with no padding.
    /// </summary>
    public class ImageEncoder
    {
        /// <summary>This is a very straightforward solution which allows using a verified image processing pipeline, provided by WPF.
        /// It's possible to eliminate conversion from raw buffers to BitmapFrame by invoking WIC native methods directly, though we'd
        /// have to implement pixel buffer access ourselves, which is doable, but not that easy.
        /// Changing PixelFormat of a BitmapFrame is much easier.
        /// </summary>
        public byte[] ConvertToPngBytes(ImageDecoder.ChunkData chunkData, int depth, BitmapPalette palette)
        {
            // The buffer must hold at least stride × H bytes for the chosen depth, or
            // BitmapSource.Create rejects it.
            var rawbuf = chunkData.Buffer;
            BitmapSource bs = null;
            switch (depth)
            {
                // Depth 2 is read the same way as depth 4, as one 4-bit palette index per pixel.
                case 2:
                case 4:
                    // Two pixels share a byte, so an odd width rounds up. For example, W = 5 gives
                    // (5 + 1) >> 1 = 3 bytes per row.
                    var indexedStride = (chunkData.W + 1) >> 1;
                    bs = BitmapSource.Create(chunkData.W, chunkData.H, 96, 96, PixelFormats.Indexed4, palette, rawbuf, indexedStride);
                    break;

                case 8:
                    // One byte per pixel, so the stride equals the width.
                    bs = BitmapSource.Create(chunkData.W, chunkData.H, 96, 96, PixelFormats.Indexed8, palette, rawbuf, chunkData.W);
                    break;

                case 15:
                    // Two bytes per pixel. For example, W = 100 gives a stride of 200.
                    bs = BitmapSource.Create(chunkData.W, chunkData.H, 96, 96, PixelFormats.Bgr555, null, rawbuf, chunkData.W << 1);
                    break;

                case 16:
                    bs = BitmapSource.Create(chunkData.W, chunkData.H, 96, 96, PixelFormats.Bgr565, null, rawbuf, chunkData.W << 1);
                    break;

                case 32:
                    // Four bytes per pixel. For example, W = 100 gives a stride of 400.
                    bs = BitmapSource.Create(chunkData.W, chunkData.H, 96, 96, PixelFormats.Bgra32, null, rawbuf, chunkData.W << 2);
                    break;

                default:
                    // Unsupported format
                    break;
            }

            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bs));
            var memStream = new MemoryStream();
            // ToArray copies the encoded stream, so the bytes stay valid after the dispatcher is
            // shut down.
            encoder.Save(memStream);
            var bytes = memStream.ToArray();
            // Shuts down the dispatcher of the thread that created the bitmap, after encoding has
            // finished.
            bs.Dispatcher.InvokeShutdown();
            return bytes;
        }

    }
}

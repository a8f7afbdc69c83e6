using log4net;
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Security;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Dratavo.RemoteControl.Server.Protocol
{
    /// <summary>Wraps and provides .NET like interface for CImageDecode.</summary>    
    public sealed class ImageDecoder : IDisposable
    {
        private readonly CImageDecoder m_decoder;
        private readonly List<ChunkData> m_chunks = new List<ChunkData>();
        private readonly int m_bpp;
        private readonly int m_imageSize;
        private BitmapPalette m_palette;
        private static readonly ILog logger = LogManager.GetLogger(typeof(ImageDecoder));


        /// <summary>Chunk data structure.</summary>
        public class ChunkData
        {
            /// <summary>Creates a chunk data instance which describes the specified chunk of image.</summary>
            /// <param name="buf">The raw pixel data of the image chunk.</param>
            /// <param name="chunkX">The x coordinate of the chunk relative to the origin of image.</param>
            /// <param name="chunkY">The y coordinate of the chunk relative to the origin of image.</param>
            /// <param name="chunkW">The width of the image chunk.</param>
            /// <param name="chunkH">The height of the image chunk.</param>
            public ChunkData(byte[] buf, int chunkX, int chunkY, int chunkW, int chunkH)
            {
                Buffer = buf;
                X = chunkX;
                Y = chunkY;
                W = chunkW;
                H = chunkH;
            }

            /// <summary>Gets and sets the raw pixel data for this image chunk.</summary>
            public ICollection<byte> Buffer { get; set; }

            /// <summary>Gets the x coordinate of this chunk.</summary>
            public int X { get; }

            /// <summary>Gets the y coordinate of this chunk.</summary>
            public int Y { get; }

            /// <summary>Gets the width of this chunk.</summary>
            public int W { get; }

            /// <summary>Gets and sets the height of this chunk.</summary>
            public int H { get; set; }
        }

        /// <summary>Creates instance of CImageDecoder, and calls it's Init method.</summary>
        /// <param name="imageSize">Resulting image size in bytes.</param>
        /// <param name="bpp">Bits per pixel in resulting image.</param>
        /// <param name="isReversed">False, for MagicTV codec. Set to true only for Tiger codec.</param>
        public ImageDecoder(int imageSize, int bpp, bool isReversed)
        {
            // This is whole bytes per pixel and is used only for logging; for 1, 2 or 4 bpp it is
            // 0.
            int bytesPerPixel = (bpp >> 3);
            logger.DebugFormat("Bytes per Pixel: {0}", bytesPerPixel);
            m_bpp = bpp;
            m_imageSize = imageSize;
            ScreenWidth = 0;
            ScreenHeight = 0;
            m_decoder = new CImageDecoder();
            // A negative code is an HRESULT failure; the native decoder is disposed before the
            // exception is thrown, since the caller never receives the instance.
            int hrCode = m_decoder.Init(imageSize, bpp, isReversed);
            if (hrCode < 0)
            {
                Dispose();
                Marshal.ThrowExceptionForHR(hrCode);
            }
        }

        /// <summary>Returns underlying <see cref="CImageDecoder"/>.</summary>
        /// <returns><see cref="CImageDecoder"/>.</returns>
        public CImageDecoder GetImageDecoder()
        {
            return m_decoder;
        }

        /// <summary>Gets the width of the image's screen.</summary>
        public int ScreenWidth { get; private set; }

        /// <summary>Gets the height of the image's screen.</summary>
        public int ScreenHeight { get; private set; }

        /// <summary>Returns image depth from underlying <see cref="CImageDecoder"/>.</summary>
        /// <returns>Image Depth.</returns>
        public int GetDepth()
        {
            return m_decoder.GetDepth();
        }

        /// <summary>Resets RLE table in underlying <see cref="CImageDecoder"/>.</summary>
        public void ResetRle()
        {
            m_decoder.ResetRLE();
        }

        /// <summary>Invokes CImageDecoder::Decode, then sorts out updates and copies data to managed 
        ///          <see cref="ImageDecoder.ChunkData"/> object.</summary>
        /// <param name="data">A segment of data to decode.</param>
        /// <param name="isJpeg"> True indicates that data to parse is jpeg. Set to false for MagicTV codec.</param>
        /// <exception cref="ArgumentException">Throws when the length of the data segment is 0.</exception>
        [SecurityCritical, HandleProcessCorruptedStateExceptions]
        public unsafe void DecodePacket(ArraySegment<byte> data, bool isJpeg)
        {
            if (data.Count == 0)
            {
                throw new ArgumentException("Value cannot be an empty collection.", "data");
            }

            // Chunks from the previous packet are dropped first, so GetChunk only ever sees the
            // results of the latest decode, even when this decode fails.
            m_chunks.Clear();

            try
            {
                // Pinning the whole array keeps the native pointer valid during Decode; the
                // decoder is given the address at the segment's offset and the segment's count.
                fixed (byte* pBuf = data.Array)
                {
                    if ((IntPtr)pBuf != IntPtr.Zero)
                    {
                        // The last argument is 0 for jpeg data and 1 otherwise. A failing HRESULT
                        // is logged only, and the change set is still read afterwards.
                        int hrCode = m_decoder.Decode(&pBuf[data.Offset], (ulong)data.Count, isJpeg ? 0 : 1);
                        if (hrCode < 0)
                        {
                            Exception ex = Marshal.GetExceptionForHR(hrCode);
                            logger.ErrorFormat("ImageDecoder decoding error {0}", ex.Message);
                        }
                    }
                }

                var changeset = m_decoder.GetChangeSet();
                var changesetBuf = m_decoder.GetChangeSetBuffer();
                var chnageSetSize = m_decoder.GetChangeSetSize();
                int index = 0;
                var bpp = m_bpp;
                // A 2-bpp image is sized as 4 bpp, so its chunk buffers are twice the packed size.
                if (bpp == 2)
                {
                    bpp = 4;
                }

                // Each change-set entry is five ints: x, y, w, h and an offset into the change-set
                // buffer. The index therefore moves by 5 on every path, including skipped entries.
                for (var i = 0; i < chnageSetSize; ++i)
                {
                    int chunkX = changeset[index];
                    int chunkY = changeset[index + 1];
                    int chunkW = changeset[index + 2];
                    int chunkH = changeset[index + 3];
                    int chunkBufIndex = changeset[index + 4];

                    // Negative values from the native side are skipped, so they cannot produce a
                    // negative array size or pointer offset.
                    if (chunkW < 0 || chunkH < 0 || chunkBufIndex < 0)
                    {
                        logger.ErrorFormat("ImageDecoder invalid chunk: W={0}, H={1}, index={2}", chunkW, chunkH, chunkBufIndex);
                        index += 5;
                        continue;
                    }

                    long chunkSizeLong;
                    // MagicTv and Tiger codec return (width - 1)
                    if (bpp <= 4 && (chunkW & 0x00000001) != 0)
                    {
                        // For sub-byte depths an odd w is rounded up one pixel so rows fill whole
                        // bytes. For example, w=7, h=2 at 4 bpp gives ((7+1)*2*4)>>3 = 8 bytes.
                        chunkSizeLong = ((((long)chunkW + 1) * chunkH) * bpp) >> 3;
                    }
                    else
                    {
                        // The size is computed in long so a large w*h*bpp cannot overflow before
                        // the bounds check. For example, w=10, h=10 at 16 bpp gives 200 bytes.
                        chunkSizeLong = (((long)chunkW * chunkH) * bpp) >> 3;
                    }

                    // A chunk whose offset plus size passes the end of the image buffer is
                    // skipped, so the copy below never reads outside the native buffer.
                    if ((long)chunkBufIndex + chunkSizeLong > m_imageSize)
                    {
                        logger.ErrorFormat("ImageDecoder chunk exceeds image buffer: index={0}, size={1}", chunkBufIndex, chunkSizeLong);
                        index += 5;
                        continue;
                    }

                    int chunkSize = (int)chunkSizeLong;

                    byte[] chunkBuffer = new byte[chunkSize];

                    unsafe // getting updates
                    {
                        // The bytes are copied into managed memory so each chunk outlives the next
                        // Decode call, which can overwrite the native change-set buffer.
                        Marshal.Copy(new IntPtr(&changesetBuf[chunkBufIndex]), chunkBuffer, 0, chunkSize);
                    }

                    var chunkData = new ChunkData(chunkBuffer, chunkX, chunkY, chunkW, chunkH);
                    m_chunks.Add(chunkData);
                    index += 5;
                }

                var col_table = m_decoder.GetChangeSetPalette();

                unsafe
                {
                    // A null palette pointer leaves the previous palette in place, so GetPalette
                    // returns the last palette that was received.
                    if ((IntPtr)col_table != IntPtr.Zero)
                    {
                        var color = new List<Color>();

                        // The table holds 2^bpp entries of four bytes in B,G,R order; the fourth
                        // byte is ignored and alpha is forced opaque. For example, 4 bpp gives 16
                        // colors read from 64 bytes.
                        for (int i = 0; i < (1 << m_bpp); ++i)
                        {
                            var rgb = new Color();
                            int j = i << 2;
                            rgb.B = col_table[j + 0];
                            rgb.G = col_table[j + 1];
                            rgb.R = col_table[j + 2];
                            rgb.A = 255;
                            color.Add(rgb);
                        }

                        m_palette = new BitmapPalette(color);
                    }
                }

                int screenWidth = m_decoder.GetScreenWidth();
                int screenHeight = m_decoder.GetScreenHeight();

                if (ScreenWidth != screenWidth || ScreenHeight != screenHeight)
                {
                    ScreenWidth = screenWidth;
                    ScreenHeight = screenHeight;
                }
            }
            catch (SystemException decodingError)
            {
                logger.Error(decodingError.Message);
                throw;
            }
        }

        /// <summary>Returns number of image chunks.</summary>
        public int GetChunkCount()
        {
            return m_chunks.Count;
        }

        /// <summary>Returns 'i'-th image chunk.</summary>
        /// <param name="i">Chunk index.</param>
        public ChunkData GetChunk(int i)
        {
            return m_chunks[i];
        }

        /// <summary>Returns image palette for predifined colors.</summary>
        public BitmapPalette GetPalette()
        {
            return m_palette;
        }

        /// <summary>Dripose of managed and unmanaged resources.</summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        void Dispose(bool disposing)
        {
            if (disposing)
            {
                // free managed resources
                m_decoder.Dispose();
            }
        }
    }
}

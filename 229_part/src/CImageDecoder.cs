/*
 * Wraps native JPEG and RLE decoders around one unmanaged image buffer, and exposes that buffer, a
 * change list and the screen geometry to callers such as the video encoder. Init allocates the
 * buffer, records size, depth and orientation, and sets up both decoders on that state. ResetRLE
 * and ResetJpeg repeat that setup from the stored fields. The depth and padded-width getters
 * derive their values from bitsPerPixel and the RLE decoder. Dispose and the finalizer both end in
 * ReleaseResources, which releases each native object and nulls its pointer.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;

public class CImageDecoder : IDisposable
{
    private unsafe CJpegDecoder* jpegDecoder;
    private unsafe CRLEDecoder* rleDecoder;
    private unsafe CChangeSet* changeSet;
    private unsafe byte* changeSetBuffer;
    private unsafe int* changeSetList;
    private int changeSetSize;
    private unsafe byte* imageBuffer;
    private int lastMessageType;
    private int bufferSize;
    /// <summary>
    /// Depth handed to Init; GetDepth reports it directly except when it is 16.
    /// </summary>
    private int bitsPerPixel;
    private int imageStride;
    private int screenWidth;
    private int screenHeight;
    /// <summary>
    /// Kept so ResetRLE can reapply the same buffer orientation that Init chose.
    /// </summary>
    bool reversed;
    private unsafe ChunkContainer* chunkContainer;

    ~CImageDecoder()
    {
        Dispose(false);
    }

    [HandleProcessCorruptedStateExceptions]
    protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
        // Both paths reach ReleaseResources: managed disposal goes through Destroy, and the
        // finalizer path calls it directly.
        if (disposing)
        {
            this.Destroy();
        }
        else
        {
            this.ReleaseResources();
        }
    }

    public void Dispose()
    {
        Dispose(true);
        // The resources are already released, so the finalizer must not run ReleaseResources a
        // second time.
        GC.SuppressFinalize(this);
    }

    private void Destroy()
    {
        this.ReleaseResources();
    }

    private unsafe void ReleaseResources()
    {
        Module1.free(this.imageBuffer);
        this.imageBuffer = null;
        Module1.delete(this.changeSetList, 4ul);
        this.changeSetList = null;

        // Each guarded resource is nulled after release, so a repeated ReleaseResources call skips
        // it.
        byte* buffer = this.changeSetBuffer;
        if (buffer != null)
        {
            Module1.my(buffer);
            this.changeSetBuffer = null;
        }

        if (this.jpegDecoder != null)
        {
            Module1.jy(this.jpegDecoder);
        }

        CJpegDecoder* decoder = this.jpegDecoder;
        if (decoder != null)
        {
            Module1.jy(decoder);
            Module1.delete(decoder, 48ul);
            this.jpegDecoder = null;
        }

        CRLEDecoder* rle = this.rleDecoder;
        if (rle != null)
        {
            Module1.it(rle, 1u);
            this.rleDecoder = null;
        }

        ChunkContainer* container = this.chunkContainer;
        if (container != null)
        {
            Module1.ik(container);
            Module1.delete(container, 24ul);
            this.chunkContainer = null;
        }

        CChangeSet* changes = this.changeSet;
        if (changes != null)
        {
            Module1.iu(changes, 1u);
            this.changeSet = null;
        }
    }

    /// <summary>
    /// The bool is marshalled as a single byte for native callers.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public unsafe bool Init(int imageSize, int bpp, [MarshalAs(UnmanagedType.U1)] bool isReversed)
    {
        // Starts true, and each decoder setup result is ANDed in, so Init returns false if either
        // setup reports failure.
        bool flag = true;
        Module1.jy(this.jpegDecoder);
        this.screenWidth = 0;
        this.screenHeight = 0;
        // This buffer is shared: the JPEG decoder setup on the next lines receives it, and
        // GetImageBuffer hands it out.
        this.imageBuffer = (byte*)Module1.malloc((ulong)imageSize);
        this.bufferSize = imageSize;
        this.changeSetBuffer = null;
        this.changeSetList = null;
        this.changeSet = null;
        this.bitsPerPixel = bpp;
        this.imageStride = 0;
        bool result = Module1.nc(this.jpegDecoder, this.imageBuffer, (ulong)imageSize, LIBJPEG_PIXEL_FORMAT.kJpgPixFmtRGBA, 0ul) && flag;
        CRLEDecoder.SCREEN_BUFFER_CONFIG config = isReversed ? CRLEDecoder.SCREEN_BUFFER_CONFIG.REVERSE : CRLEDecoder.SCREEN_BUFFER_CONFIG.DEFAULT;
        // The kl call sits left of &&, so the RLE setup still runs when the JPEG setup already
        // failed.
        result = Module1.kl(this.rleDecoder, imageSize, bpp, config) && result;
        this.reversed = isReversed;
        return result;
    }

    public void Cleanup()
    {
        unsafe
        {
            Module1.jy(this.jpegDecoder);
        }
    }

    public unsafe byte* GetImageBuffer()
    {
        return this.imageBuffer;
    }

    public unsafe int* GetChangeSet()
    {
        return this.changeSetList;
    }

    public int GetChangeSetSize()
    {
        return this.changeSetSize;
    }

    public unsafe byte* GetChangeSetBuffer()
    {
        return this.changeSetBuffer;
    }

    /// <summary>
    /// Rounds one row up to a whole number of 32-bit words and converts back to pixels; a depth of
    /// 0 returns the raw width.
    /// </summary>
    public int GetPaddedScreenWidth()
    {
        int num = this.screenWidth;
        if (this.GetDepth() != 0)
        {
            int depth = this.GetDepth();
            int num2;
            // Depth 2 is counted as 4 bits per pixel and depth 15 as 16 bits; any other depth is
            // used as given.
            if (depth == 2)
            {
                num2 = 4;
            }
            else if (depth == 15)
            {
                num2 = 16;
            }
            else
            {
                num2 = depth;
            }
            // Example at depth 16 and width 5: 5*16=80, 80+31=111, 111&-32=96, 96/16=6 pixels.
            // Since + binds tighter than &, the sum is masked.
            num = (this.screenWidth * num2 + 31 & -32) / num2;
        }
        return num;
    }

    public int GetScreenWidth()
    {
        return this.screenWidth;
    }

    public int GetScreenHeight()
    {
        return this.screenHeight;
    }

    public unsafe int GetDepth()
    {
        int num = this.bitsPerPixel;
        int result;
        // For a configured depth of 16, the value comes from Module1.kr on the RLE decoder instead
        // of the stored depth.
        if (num != 16)
        {
            result = num;
        }
        else
        {
            result = Module1.kr(this.rleDecoder);
        }
        return result;
    }

    public unsafe void ResetRLE()
    {
        // Repeats Init's RLE setup with the stored size, depth and orientation.
        Module1.kl(this.rleDecoder, this.bufferSize, this.bitsPerPixel, this.reversed ? CRLEDecoder.SCREEN_BUFFER_CONFIG.REVERSE : CRLEDecoder.SCREEN_BUFFER_CONFIG.DEFAULT);
    }

    private unsafe void ResetJpeg()
    {
        Module1.jy(this.jpegDecoder);
        // Unlike Init, which passes a stride of 0, this passes the current imageStride.
        Module1.nc(this.jpegDecoder, this.imageBuffer, (ulong)this.bufferSize, LIBJPEG_PIXEL_FORMAT.kJpgPixFmtRGBA, (ulong)this.imageStride);
    }
}

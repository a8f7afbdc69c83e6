/*
 * Records frames pulled from a CImageDecoder, along with skin, cursor, ripple and mouse settings.
 * The constructor allocates the two skin rectangles and the native encoder object. The setters
 * store the mouse and projection options, and SetMouseState turns button presses into ripples.
 * WriteFrame checks the decoder's screen size against the recorded input size before passing the
 * decoder's buffer, change list and depth to the four-argument overload. Dispose(true) calls nf.
 */
using System;
using System.Runtime.InteropServices;

public partial class CVideoEncoder  : IDisposable
{
    private unsafe char* splashText;    
    private unsafe FontSlide* fontSlide;
    private unsafe byte* skinFrameBuffer;
    private int skinWidth;
    private int skinHeight;
    private bool skinEnabled;
    private unsafe tagRECT* skinScreenRect;
    private unsafe tagRECT* skinDeviceRect;
    private int skinRotation;
    private int clientSideRotation;
    private bool screenProjection;
    private bool mouseMovement;
    private bool mouseClicks;
    private unsafe byte* videoBuffer32;
    private unsafe byte* cursorBuffer;
    private int cursorWidth;
    private int cursorHeight;
    private unsafe byte* rippleBuffer;
    private int rippleWidth;
    private int rippleHeight;
    private int rippleFrames;
    private unsafe CEncoderLib* encoder;
    /// <summary>
    /// Source of every frame WriteFrame records; it may be swapped with SetImageDecoder, and a null
    /// value makes WriteFrame return 1.
    /// </summary>
    private CImageDecoder imageDecoder;
    private CImageTransformationUtility imageTransformationUtility;
    private int videoWidth;
    private int videoHeight;
    private int inputWidth;
    private int inputHeight;
    private int inputDepth;
    private int inputStride;
    /// <summary>
    /// Allows WriteFrame to accept a screen-size change in which the old input width equals the new
    /// height.
    /// </summary>
    private bool isRotatable;
    private bool isRecording;
    private ulong curTime;
    private ulong prevTime;
    /// <summary>
    /// Button state is kept per button so that only a press transition, not a held button, adds a
    /// ripple.
    /// </summary>
    private bool leftMouseDown;
    private bool rightMouseDown;
    private int mouseX;
    private int mouseY;
    private unsafe Ripple* ripples;
    private int rippleCount;

    public unsafe CVideoEncoder(CImageDecoder imageDecoder)
    {
        this.imageDecoder = imageDecoder;
        this.videoWidth = 0;
        this.videoHeight = 0;
        this.inputWidth = 0;
        this.inputHeight = 0;
        this.splashText = null;
        this.isRecording = false;
        this.skinEnabled = false;
        tagRECT* ptr = (tagRECT*)Module1.@new(16ul);
        this.skinScreenRect = ptr;
        tagRECT* ptr2 = (tagRECT*)Module1.@new(16ul);
        this.skinDeviceRect = ptr2;
        CMFEncoder* ptr3 = (CMFEncoder*)Module1.@new(72ul);
        CMFEncoder* ptr4;
        try
        {
            // Module1.hk runs only on a non-null allocation; otherwise the encoder pointer stays
            // null.
            ptr4 = ptr3 != null ? Module1.hk(ptr3) : null;
        }
        catch
        {
            // Frees the 72-byte block and rethrows, so a failing hk call does not leak it.
            Module1.delete(ptr3, 72ul);
            throw;
        }
        this.encoder = (CEncoderLib*)ptr4;
    }

    public void SetImageDecoder(CImageDecoder decoder)
    {
        this.imageDecoder = decoder;
    }

    public unsafe int WriteFrame(int rotation, int clientRotation)
    {
        // clientRotation is only stored here; the overload receives just rotation.
        this.clientSideRotation = clientRotation;
        if (this.imageDecoder == null)
        {
            return 1;
        }
        // Any change in width or height from the recorded input size must match a rotation, or
        // recording stops.
        if (this.imageDecoder.GetScreenWidth() != this.inputWidth || this.imageDecoder.GetScreenHeight() != this.inputHeight)
        {
            // Example: recorded input 800x480 and decoder now 480x800 gives inputWidth 800 equal
            // to screen height 800, so with isRotatable the new size is adopted; 1024x600 instead
            // stops recording and returns 1.
            if (this.inputWidth != this.imageDecoder.GetScreenHeight() || !this.isRotatable)
            {
                this.StopRecording();
                return 1;
            }
            this.inputWidth = this.imageDecoder.GetScreenWidth();
            this.inputHeight = this.imageDecoder.GetScreenHeight();
            this.inputStride = this.imageDecoder.GetPaddedScreenWidth();
        }
        // The stride is refreshed on every frame from the decoder's padded width, not only after a
        // size change.
        this.inputStride = this.imageDecoder.GetPaddedScreenWidth();
        return this.WriteFrame(this.imageDecoder.GetImageBuffer(), this.imageDecoder.GetChangeSet(), this.imageDecoder.GetDepth(), rotation);
    }

    public void SetMouseState(int x, int y, int state)
    {
        this.mouseX = x;
        this.mouseY = y;
        // Negative states and states above 3 only update the stored position.
        if (state <= 3)
        {
            switch (state)
            {
                case 0:
                    // A ripple is added only when clicks are recorded and the left button was up,
                    // so repeated state-0 reports while held add none.
                    if (this.mouseClicks && !this.leftMouseDown)
                    {
                        this.AddRipple(x, y);
                    }
                    this.leftMouseDown = true;
                    return;
                case 1:
                    this.leftMouseDown = false;
                    return;
                case 2:
                    // Same transition rule as the left button, tracked separately for the right
                    // button.
                    if (this.mouseClicks && !this.rightMouseDown)
                    {
                        this.AddRipple(x, y);
                    }
                    this.rightMouseDown = true;
                    return;
                case 3:
                    this.rightMouseDown = false;
                    break;
            }
        }
    }

    public void SetScreenProjection([MarshalAs(UnmanagedType.U1)] bool screenHasProjection)
    {
        this.screenProjection = screenHasProjection;
    }

    public void SetMouseMovement([MarshalAs(UnmanagedType.U1)] bool recordMouseMovement)
    {
        this.mouseMovement = recordMouseMovement;
    }

    public void SetMouseClicks([MarshalAs(UnmanagedType.U1)] bool recordMouseClicks)
    {
        this.mouseClicks = recordMouseClicks;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public bool IsRecording()
    {
        return this.isRecording;
    }

    protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
        // With disposing false, nothing is released here.
        if (disposing)
        {
            this.nf();
        }
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
}

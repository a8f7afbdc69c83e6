/*
 * Drives a native CVideoEncoder that turns frames from an image source into a recording file,
 * adding cursor, click ripple, rotation and projection settings. Callers set the image source
 * first, because that creates the encoder the cursor, flag and mouse setters use. Then they set
 * the lock, file name, frame rate and limits, and finally call StartRecording. A process-wide
 * counter caps simultaneous recordings, and StopRecording releases the slot. For still-image
 * sources a 16 ms timer paces frames; for a VideoDecoder source the caller pushes frames through
 * WriteFrame. Every written frame counts toward a maximum duration that stops recording.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Timers;
using System.Windows.Media.Imaging;
using log4net;
using Dratavo.XSight.Framework.Core;
using Dratavo.XSight.Service.Contracts.Skin;
using Dratavo.RemoteControl.Server.Protocol.Messages.RemoteControl;



namespace Dratavo.RemoteControl.Server.Protocol
{
    /// <summary>
    ///     Encodes images streamed to the server into an mp4 video file.
    /// </summary>
    public sealed class VideoEncoder : IVideoEncoder, IDisposable
    {
        private static readonly ILog s_log = LogManager.GetLogger(typeof (VideoEncoder));

        /// <summary>
        /// Guards the static count and hash-code set below, which all instances share.
        /// </summary>
        private static readonly object s_concurrentRecordingsLock = new object();
        /// <summary>
        /// Hash codes of instances holding a recording slot. StopRecording decrements the count
        /// only when it removes this instance's entry, so repeated stops release a slot at most
        /// once.
        /// </summary>
        private static readonly HashSet<int> s_concurrentRecordings = new HashSet<int>();
        /// <summary>
        /// Number of slots in use, compared against MaxConcurrentRecordings when a recording
        /// starts.
        /// </summary>
        private static int s_concurrencyRecordingsCount;

        /// <summary>
        /// // Not using ITimeService because this is once in a while call.
        /// </summary>
        private readonly Stopwatch _runningStopwatch;

        private readonly IDratavoSkinsService _skinService;
        /// <summary>
        /// True unless SetOSType sees a code in 30000 to 39999. Passed to the native
        /// StartRecording.
        /// </summary>
        private bool _auto = true;
        private CVideoEncoder _encode;
        /// <summary>
        /// Frames written since StartRecording. Used with the frame duration to enforce the maximum
        /// length.
        /// </summary>
        private int _frameCount = 0;

        /// <summary>
        /// Supplied by SetLock, not created here. Timer ticks, pause and stop all lock on it, so it
        /// must be set before recording starts; locking on null throws ArgumentNullException.
        /// </summary>
        private object _lock;
        private System.Timers.Timer _recordTimer;
        private string _fileName;
        private int _rotate;
        private int _clientSideRotation;
        private bool _screenProjection;
        private bool _recording;
        private bool _paused;
        private bool _recordMouseMovement;
        private bool _recordMouseClicks;
        /// <summary>
        /// Leftover milliseconds not yet spent on a frame, carried from one timer tick to the next.
        /// </summary>
        private long _recordTimeElapsedInMs;
        /// <summary>
        /// The default of 200 ms means five frames per second until SetFrameRate changes it.
        /// </summary>
        private int _frameDurationInMs = 200;
        /// <summary>
        /// Callback run after WriteFrame stops a recording for exceeding the maximum duration.
        /// </summary>
        private Action _tryStopRecording;
        private IImageSource _imageSource;
        /// <summary>
        /// Default cap of three minutes, changed only through SetMaxDuration.
        /// </summary>
        private int _maxDurationInSeconds = 180;

        /// <summary>
        /// The maximum number of recordings that can be performed simultaneously.
        /// </summary>
        public static int MaxConcurrentRecordings { get; set; } = 1;

        public VideoEncoder(IDratavoSkinsService skinServiceClient)
        {
            _skinService = skinServiceClient;
            _runningStopwatch = new Stopwatch();
        }

        /// <summary>
        /// A VideoDecoder source delivers frames through its output callback, so the timer pacing
        /// skips it.
        /// </summary>
        public bool IsVideoStreaming => (_imageSource is VideoDecoder);

        public int FrameDuration => _frameDurationInMs;

        [HandleProcessCorruptedStateExceptions]
        public void SetImageSource(IImageSource imageSource)
        {
            // The first call creates the native encoder. Later calls keep that encoder and only
            // swap its image decoder.
            if (_encode == null)
                _encode = new CVideoEncoder(imageSource);
            else
                _encode.SetImageDecoder(imageSource);

            // The cursor images are reloaded from disk on every call. This needs _encode, which is
            // why it follows the creation above.
            SetCursor();

            _imageSource = imageSource;
        }

        [HandleProcessCorruptedStateExceptions]
        public void SetCursor()
        {
            // The path is relative to the process's current directory, and a missing file throws
            // from FileStream.
            var cursor = (BitmapFrame) new PngBitmapDecoder(new FileStream("CursorIcons\\cursor.png", FileMode.Open, FileAccess.Read, FileShare.Read),
                                            BitmapCreateOptions.PreservePixelFormat,
                                            BitmapCacheOption.Default)
                .Frames[0];

            // Converting to Bgra32 gives four bytes per pixel, which matches the buffer size and
            // stride below.
            BitmapSource cursorBitmap = new FormatConvertedBitmap(cursor,
                                                                  System.Windows.Media.PixelFormats.Bgra32,
                                                                  null,
                                                                  0);

            // For a 32 by 32 image this is 32*32*4 = 4096 bytes, copied with a stride of 128 bytes
            // per row.
            var buffer = new byte[cursorBitmap.PixelWidth * cursorBitmap.PixelHeight * 4];
            cursorBitmap.CopyPixels(buffer, 4 * cursorBitmap.PixelWidth, 0);

            unsafe
            {
                fixed (byte* ptr = buffer)
                {
                    // Pinning keeps the array from moving while the native call reads it. The
                    // width argument is a fixed 32 rather than the measured PixelWidth.
                    _encode.SetCursor(ptr, 32, cursorBitmap.PixelHeight, 3);
                }
            }

            // The click ripple image goes through the same load, convert, copy and pin sequence.
            var ripple = (BitmapFrame) new PngBitmapDecoder(new FileStream("CursorIcons\\ripple.png", FileMode.Open, FileAccess.Read, FileShare.Read),
                                                            BitmapCreateOptions.PreservePixelFormat,
                                                            BitmapCacheOption.Default)
                .Frames[0];

            cursorBitmap = new FormatConvertedBitmap(ripple,
                                                     System.Windows.Media.PixelFormats.Bgra32,
                                                     null,
                                                     0);
            buffer = new byte[cursorBitmap.PixelWidth * cursorBitmap.PixelHeight * 4];
            cursorBitmap.CopyPixels(buffer, 4 * cursorBitmap.PixelWidth, 0);

            unsafe
            {
                fixed (byte* ptr = buffer)
                {
                    _encode.SetRipple(ptr, 32, cursorBitmap.PixelHeight, 6);
                }
            }
        }

        /// <summary>
        ///     Sets the rotation status of the screen.
        /// </summary>
        /// <param name="rotation">0 = 0 degrees, 1 = 90 degree clockwise, 2 = 180 degrees, 3 = 270 degree clockwise.</param>
        public void SetRotation(int rotation)
        {
            // Only stored here; the value is passed to the encoder on each WriteFrame.
            _rotate = rotation;
        }

        /// <summary>
        ///     Set the client side rotation which is received with each web message.
        /// </summary>
        /// <param name="rotation">0 = 0 degrees, 1 = 90 degree clockwise, 2 = 180 degrees, 3 = 270 degree clockwise.</param>
        public void SetClientSideRotation(int rotation)
        {
            // Passed on each WriteFrame together with the rotation set above.
            _clientSideRotation = rotation;
        }

        /// <summary>
        ///     Sets the OS type of the device which is used to automatically determine projection type.
        /// </summary>
        public void SetOSType(int osType)
        {
            // For example, 35000 gives false and 50000 gives true. Projection below is ORed in, so
            // once SetOSType or SetFlags turns it on it stays on for this instance. 35000 also
            // sets projection, while 50000 does not.
            _auto = osType < 30000 || osType > 39999; // set _auto to true if not Windows platform

            // determine if screen is projection TV (SAT-29771: Samsung Tizen message.Flags are always zero regardless of projection setting)
            _screenProjection |= (osType >= 10000 && osType <= 39999) || (osType >= 70000 && osType <= 80000);
        }

        /// <summary>
        ///     Set the status flags of the device which determines if the screen display is projection TV display.
        /// </summary>
        public void SetFlags(int flags)
        {
            // The bit with value 8 marks projection. The combined flag is then pushed to the
            // encoder, so SetImageSource must have run first.
            _screenProjection |= (flags & 8) != 0;

            _encode.SetScreenProjection(_screenProjection);
        }

        public void SetMouseMovement(bool recordMouseMovement)
        {
            // Also saved so that PauseRecording can restore it on resume.
            _encode.SetMouseMovement(recordMouseMovement);
            _recordMouseMovement = recordMouseMovement;
        }

        public void SetMouseClicks(bool recordMouseClicks)
        {
            // Also saved so that PauseRecording can restore it on resume.
            _encode.SetMouseClicks(recordMouseClicks);
            _recordMouseClicks = recordMouseClicks;
        }

        public void SetLock(object lockValue)
        {
            _lock = lockValue;
        }

        public void SetVideoName(string filename)
        {
            _fileName = filename;
        }

        public string GetVideoName()
        {
            return _fileName;
        }

        public void SetFrameRate(int fps)
        {
            // Example: 30 fps gives 1000/30 = 33.3, rounded to 33 ms. 0 is raised to 2 fps (500
            // ms), and 500 is lowered to 120 fps (8 ms).
            fps = fps.Clamp(2, 120);
            _frameDurationInMs = Convert.ToInt32(1000.0 / fps);
        }

        public void SetMaxDuration(int maxDurationInSeconds, Action actionMaxDurationReached)
        {
            // Limited to between 1 second and 30 minutes.
            maxDurationInSeconds = maxDurationInSeconds.Clamp(1, 1800);
            _maxDurationInSeconds = maxDurationInSeconds;
            _tryStopRecording = actionMaxDurationReached;
        }

        [HandleProcessCorruptedStateExceptions]
        public bool StartRecording(string splashText, int bitrate)
        {
            if (splashText == null)
                throw new ArgumentNullException("splashText");

            bool bResult;
            // A slot is taken under the static lock whenever the count allows, even when _encode
            // is null. In that case true is returned without starting the encoder, and only
            // StopRecording or Dispose gives the slot back.
            lock (s_concurrentRecordingsLock)
            {
                bResult = (s_concurrencyRecordingsCount < MaxConcurrentRecordings);

                if (bResult) // Increase the number of concurrent recordings), if possible.
                {
                    s_concurrencyRecordingsCount++;
                    s_concurrentRecordings.Add(GetHashCode());
                }
            }

            if (bResult && _encode != null)
            {
                // Bitrate is clamped to 1 through 200000 before the unsigned cast, so negative
                // input becomes 1.
                uint br = (uint) bitrate.Clamp(1, 200000);
                // Turns the frame duration back into frames per second. For example, 33 ms gives
                // 30.3, rounded to 30, and the default 200 ms gives 5.
                uint duration = (uint) Convert.ToInt32((1000.0 / _frameDurationInMs));

                unsafe
                {
                    // Both strings are copied to char arrays and pinned for the native call. A
                    // null _fileName throws here, so SetVideoName must come first.
                    fixed (char* filenamePointer = _fileName.ToCharArray(), splashTextPointer = splashText.ToCharArray())
                    {
                        _encode.StartRecording(filenamePointer, splashTextPointer, _auto, br, duration);
                    }
                }

                // The timer raises Elapsed every 16 ms on a thread-pool thread. CalculateFrameRate
                // then decides whether a frame is due.
                _recordTimer = new System.Timers.Timer(16);
                _recordTimer.Elapsed += (oAdr, eLA) => CalculateFrameRate();
                _frameCount = 0;
                _runningStopwatch.Restart(); // Here we try to receive as many images as possible.
                _recordTimer.Start();
            }

            return bResult;
        }

        [HandleProcessCorruptedStateExceptions]
        private void CalculateFrameRate()
        {
            if (IsVideoStreaming)
                return;

            lock (_lock)
            {
                _runningStopwatch.Stop();
                var elapsedMs = _runningStopwatch.ElapsedMilliseconds;
                _runningStopwatch.Restart();
                _recordTimeElapsedInMs += elapsedMs;
                // Example: with a 200 ms frame, a leftover of 190 plus a 20 ms tick gives 210, so
                // one frame is due and 10 ms carries over. At most one frame is written per tick
                // even when several are due, and only if the source reports a frame available.
                var numberOfImagesToRecord = _recordTimeElapsedInMs / _frameDurationInMs;
                _recordTimeElapsedInMs %= _frameDurationInMs;
                if (numberOfImagesToRecord >= 1 && _imageSource != null && _imageSource.IsFrameAvailable())
                {
                    WriteFrame();
                }
            }
        }

        public void WriteFrame()
        {
            // Calls that arrive after a stop, or before any start, end here.
            if (_encode == null || !_encode.IsRecording())
            {
                return;
            }

            var error = _encode.WriteFrame(_rotate, _clientSideRotation);
            _frameCount++;

            // Example: at 200 ms per frame with a 180 s cap, frame 901 gives 180200 > 180000 and
            // stops the recording. The callback runs only in this case.
            if (_encode.IsRecording() && _frameCount * _frameDurationInMs > _maxDurationInSeconds * 1000)
            {
                StopRecording();
                _tryStopRecording?.Invoke();
            }
            else if (error != 0 && _encode.IsRecording())
            {
                // A non-zero native result ends the recording without calling the max-duration
                // callback.
                StopRecording();
            }
        }

        [HandleProcessCorruptedStateExceptions]
        public void SetMouseState(MouseMessage mouseMessage)
        {
            if (mouseMessage == null)
                return;

            // Needs _encode, so SetImageSource must have been called first.
            _encode.SetMouseState(mouseMessage.X, mouseMessage.Y, mouseMessage.EventType);
        }

        [HandleProcessCorruptedStateExceptions]
        public void PauseRecording()
        {
            // Each call toggles between paused and running. The decoder's Pause is called on both
            // kinds of call.
            lock (_lock)
            {
                var vDecoder = _imageSource as VideoDecoder;
                if (vDecoder != null)
                {
                    vDecoder.Pause();
                }
                if (_encode != null)
                {
                    if (_paused)
                    {
                        _paused = false;
                        // Resuming restores the saved mouse options and resets the encoder's time.
                        // It then continues the stopwatch, so the time spent paused is not counted
                        // toward the next frame.
                        _encode.SetMouseMovement(_recordMouseMovement);
                        _encode.SetMouseClicks(_recordMouseClicks);
                        _encode.ResetTime();
                        _runningStopwatch.Start();
                        // The timer is restarted only if recording started with an encoder and
                        // has not been stopped.
                        _recordTimer?.Start();
                    }
                    else
                    {
                        _paused = true;
                        // While paused, mouse input is not recorded and the timer stops producing
                        // frames.
                        _encode.SetMouseMovement(false);
                        _encode.SetMouseClicks(false);
                        _recordTimer?.Stop();
                        _runningStopwatch.Stop();
                    }
                }
            }
        }

        [HandleProcessCorruptedStateExceptions]
        public void StopRecording()
        {
            s_log.TraceBegin();

            s_log.Debug("ConcurrentRecordingsLock encountered.");
            lock (s_concurrentRecordingsLock)
            {
                s_log.Debug("ConcurrentRecordingsLock entered.");
                if (s_concurrencyRecordingsCount > 0) // If we are in .dispose(), then StopRecording could be called twice.
                {
                    // Only an instance that actually holds a slot releases one. A second stop, or
                    // a stop without a successful start, leaves the count unchanged.
                    if (s_concurrentRecordings.Remove(GetHashCode()))
                    {
                        s_concurrencyRecordingsCount--;
                        s_log.DebugFormat("Conncurrent Recordings = {0}",
                                          s_concurrencyRecordingsCount.ToString(CultureInfo.InvariantCulture));
                    }
                }
            }

            lock (_lock)
            {
                // The timer is disposed and nulled, so a later pause toggle cannot restart it.
                if (_recordTimer != null)
                {
                    _recordTimer.Stop();
                    _recordTimer.Dispose();
                    _recordTimer = null;
                }
                _runningStopwatch.Stop();

                if (_encode != null)
                {
                    s_log.Debug("Calling video encoder StopRecording.");
                    _encode.StopRecording();
                }
            }

            s_log.TraceEnd();
        }

        [HandleProcessCorruptedStateExceptions]
        public bool IsRecording()
        {
            // False before SetImageSource or after Dispose; otherwise whatever the native encoder
            // reports.
            if (_encode == null)
                return false;

            return (_encode.IsRecording());
        }

        [HandleProcessCorruptedStateExceptions]
        public bool HasStartedRecording()
        {
            return (_encode == null);
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        [HandleProcessCorruptedStateExceptions]
        private void Dispose(bool disposeManagedResources)
        {
            // Held while stopping. StopRecording takes the same lock again, which Monitor allows
            // on the same thread.
            lock (s_concurrentRecordingsLock)
            {
                if (disposeManagedResources)
                {
                    StopRecording();

                    if (_encode != null)
                        _encode.Dispose();

                    // After this, IsRecording returns false and the setters that use _encode
                    // throw.
                    _encode = null;
                }
            }
        }

        /// <summary>
        /// Treats the first pixel's RGB as the background colour and turns every pixel with that
        /// RGB into opaque white, stepping four bytes per pixel. The buffer must hold at least
        /// width*height*4 bytes.
        /// </summary>
        private static void BufferRemoveAlpha(byte[] buffer, int width, int height)
        {
            int idx = 0;

            // An empty buffer throws here.
            byte r = buffer[idx];
            byte g = buffer[idx + 1];
            byte b = buffer[idx + 2];
            for (int i = 0; i < width * height; i++)
            {
                if ((buffer[idx] == r) && (buffer[idx + 1] == g) && (buffer[idx + 2] == b)) // Remove background color
                {
                    buffer[idx + 0] = 255;
                    buffer[idx + 1] = 255;
                    buffer[idx + 2] = 255;
                    buffer[idx + 3] = 255;
                }

                idx += 4;
            }
        }
    }
}

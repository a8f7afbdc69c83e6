/*
 * Feeds screen messages into a VideoDecoder and writes the decoded output to a VideoEncoder
 * supplied by the caller. Start builds the decoder, wires its output and size events, and hands it
 * to the encoder as the image source along with this object's lock. It also sets a file path in
 * the given directory. ProcessMessage passes image data to the decoder once a full frame has
 * arrived and forwards mouse events. The output callback throttles WriteFrame calls to the
 * encoder's frame duration. Stop ends the stream and disposes the decoder.
 */
using System;
using System.IO;
using Dratavo.Comm.Protocol;
using Dratavo.XSight.Framework.Core;
using Dratavo.RemoteControl.Server.Protocol.Messages.RemoteControl;

namespace Dratavo.RemoteControl.Server.Protocol
{
    /// <summary>
    ///     VideoStreamingRecorder handles streaming video handling and converting it to video file.
    /// </summary>
    /// <remarks>
    ///     VideoStreamingRecorder wraps a VideoDecoder and pipes its image output to a VideoEncoder.
    /// </remarks>
    public sealed class VideoStreamingRecorder : IDisposable
    {
        /// <summary>
        /// Shared with the encoder through SetLock, so message processing, timer ticks, pause and
        /// stop all run under one monitor.
        /// </summary>
        private readonly object _lock;

        private VideoDecoder _videoDecoder;
        private VideoEncoder _encoder;
        /// <summary>
        /// Screen messages are ignored while this is false, so decoding starts from a full image.
        /// </summary>
        private bool _gotFirstFrame;
        /// <summary>
        /// A value of -1 means nothing has been written yet, so the next decoder output is written
        /// at once.
        /// </summary>
        private long _lastTickCount;
        /// <summary>
        /// Rotation from the latest full-screen message, applied when the decoder reports a size
        /// change.
        /// </summary>
        private int _rotation = 0;

        /// <summary>
        ///     Gets the underlying VideoDecoder instance.
        /// </summary>
        public VideoDecoder VideoDecoder => _videoDecoder;

        public VideoStreamingRecorder()
        {
            _lock = new object();
        }

        /// <summary>
        ///     Starts video streaming.
        /// </summary>
        public void Start(VideoEncoder encoder, string deviceName, string videoFileDirectory)
        {
            lock (_lock)
            {
                // A null encoder throws before any other state changes.
                _encoder = encoder ?? throw new ArgumentNullException("encoder");
                _videoDecoder = new VideoDecoder();
                _gotFirstFrame = false;
                _lastTickCount = -1;

                _videoDecoder.Init(0, 0, true);
                _videoDecoder.OnOutputReady += DecoderOutputReady;
                _videoDecoder.OnImageChanged += ImageSizeChanged;
                // This creates or rewires the encoder's native side and makes its IsVideoStreaming
                // true, which turns off the encoder's timer pacing.
                _encoder.SetImageSource(_videoDecoder);
                _encoder.SetLock(_lock);

                // Environment variables in the path are expanded. CreateDirectory also succeeds
                // when the directory already exists.
                videoFileDirectory = Environment.ExpandEnvironmentVariables(videoFileDirectory);
                Directory.CreateDirectory(videoFileDirectory);
                string videoFileName = ScreenMessageConverter.GenerateVideoFilename(deviceName, videoFileDirectory);
                _encoder.SetVideoName(Path.Combine(videoFileDirectory, videoFileName));
            }
        }

        /// <summary>
        ///     Stops video streaming and releases associated resources.
        /// </summary>
        public void Stop()
        {
            lock (_lock)
            {
                if (_videoDecoder != null)
                {
                    // The decoder is flushed before cleanup and dispose. The encoder is only
                    // dropped here, not stopped or disposed.
                    _videoDecoder.ProcessEndOfStream();
                    _videoDecoder.Cleanup();
                    _videoDecoder.Dispose();
                    _videoDecoder = null;
                }

                _encoder = null;
            }

            _gotFirstFrame = false;
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        ///     Processes an incoming Messages.<see cref="PocketMessage" />.
        /// </summary>
        public bool ProcessMessage(PocketMessage message)
        {
            lock (_lock)
            {
                if (_encoder != null)
                {
                    if (_videoDecoder != null)
                    {
                        if (message != null)
                        {
                            // Any screen message counts as handled and returns true, even when its
                            // data is skipped.
                            var cfhMessage = message as BaseScreenMessage;
                            if (cfhMessage != null)
                            {
                                var fullMessage = cfhMessage as FullScreenMessage;
                                if (fullMessage != null)
                                {
                                    _gotFirstFrame = true;
                                    _rotation = fullMessage.Rotation;
                                }

                                // Image data is passed straight through as array, offset and
                                // count, without copying.
                                if (_gotFirstFrame)
                                {
                                    _videoDecoder.ProcessInput(cfhMessage.ImageData.Array,
                                                               cfhMessage.ImageData.Offset,
                                                               cfhMessage.ImageData.Count);
                                }

                                return true;
                            }
                            // The cast requires that any message with the mouse-event type code is
                            // a MouseMessage; otherwise it throws InvalidCastException.
                            if (message.MessageType == (int) CFHCmd.CfhMouseEvent)
                            {
                                _encoder.SetMouseState((MouseMessage) message);
                                return true;
                            }
                        }
                    }
                }
            }

            // Reached when not started, when the message is null, or when it is of another kind.
            return false;
        }

        private void ImageSizeChanged()
        {
            // Applies the rotation taken from the latest full-screen message.
            _encoder.SetRotation(_rotation);
        }

        private void DecoderOutputReady(long tickCount)
        {
            // Example with FrameDuration 33: outputs at ticks 0, 20 and 40 are written at 0 and
            // 40. Tick 20 is skipped because only 20 has passed since the last write.
            if (_lastTickCount < 0 || tickCount - _lastTickCount >= _encoder.FrameDuration)
            {
                _lastTickCount = tickCount;
                _encoder.WriteFrame();
            }
        }

        private void Dispose(bool disposeManagedResources)
        {
            if (disposeManagedResources)
            {
                Stop();
            }
        }
    }
}

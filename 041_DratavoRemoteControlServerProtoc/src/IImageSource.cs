namespace Dratavo.RemoteControl.ImageProcessing
{
    /// <summary>
    /// Source of screen frames for the video encoder (the screen decoder or a video stream decoder).
    /// </summary>
    public interface IImageSource
    {
        /// <summary>
        /// True when a decoded frame is ready to be recorded.
        /// </summary>
        bool IsFrameAvailable();
    }
}

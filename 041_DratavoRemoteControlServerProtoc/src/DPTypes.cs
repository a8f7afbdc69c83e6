/*
 * Declares shared types with no logic of their own: two color-depth enums, one as combinable bit
 * flags and one as plain bits-per-pixel values, and the contract for a video recording encoder.
 */
using System;
using Dratavo.Comm.Protocol;
using Dratavo.RemoteControl.ImageProcessing;

namespace Dratavo.RemoteControl.Server.Protocol
{
    /// <summary>
    /// Each flag is a single bit from 0x0100 upward, so depths combine with OR without touching the
    /// low byte; for example, 2 bpp with 8 bpp gives 0x0500.
    /// </summary>
    [Flags]
    public enum ColorQualityFlags
    {
        Flag2Bpp = 0x0100,
        Flag4Bpp = 0x0200,
        Flag8Bpp = 0x0400,
        Flag16Bpp = 0x0800
    }

    /// <summary>
    /// Each nonzero value equals the bits per pixel it names, so ColorQuality8Bpp casts to 8, and
    /// zero selects the default depth.
    /// </summary>
    public enum ColorQuality
    {
        ColorQualityDefault = 0,
        ColorQuality2Bpp = 2,
        ColorQuality4Bpp = 4,
        ColorQuality8Bpp = 8,
        ColorQuality16Bpp = 16,
        ColorQuality32Bpp = 32
    }

    public interface IVideoEncoder : IDisposable
    {
        string GetVideoName();
        bool HasStartedRecording();
        bool IsRecording();
        void PauseRecording();
        void SetClientSideRotation(int rotation);
        void SetCursor();
        void SetFlags(int flags);
        void SetFrameRate(int fps);
        void SetImageSource(IImageSource imageSource);
        void SetLock(object lockValue);
        void SetMaxDuration(int maxDurationInSeconds, Action actionMaxDurationReached);
        void SetMouseClicks(bool recordMouseClicks);
        void SetMouseMovement(bool recordMouseMovement);
        void SetMouseState(Messages.RemoteControl.MouseMessage mouseMessage);
        void SetOSType(int osType);
        void SetRotation(int rotation);
        void SetSkinData(Messages.ValraNix.VideoRecordingSkinData skinData, bool includeSkin);
        void SetVideoName(string filename);
        bool StartRecording(string splashText, int bitrate);
        void StopRecording();
    }
}

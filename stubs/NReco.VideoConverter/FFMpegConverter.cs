// Stands in for the NReco.VideoConverter package: runs the ffmpeg found on PATH to take a video thumbnail or convert a file.
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;

namespace NReco.VideoConverter
{
    public class FFMpegException : Exception
    {
        public FFMpegException(int errorCode, string message) : base(message)
        {
            ErrorCode = errorCode;
        }

        public int ErrorCode { get; }
    }

    public class ConvertSettings
    {
        internal string VideoFrameSize { get; private set; }

        public void SetVideoFrameSize(int width, int height)
        {
            VideoFrameSize = string.Format(CultureInfo.InvariantCulture, "{0}x{1}", width, height);
        }
    }

    public class FFMpegConverter
    {
        public void GetVideoThumbnail(string inputFile, Stream outputJpegStream)
        {
            Run("-i \"" + inputFile + "\" -vframes 1 -f mjpeg pipe:1", outputJpegStream);
        }

        public void ConvertMedia(string inputFile, string inputFormat, Stream outputStream, string outputFormat, ConvertSettings settings)
        {
            var size = settings?.VideoFrameSize != null ? " -s " + settings.VideoFrameSize : string.Empty;
            Run("-f " + inputFormat + " -i \"" + inputFile + "\"" + size + " -f " + outputFormat + " pipe:1", outputStream);
        }

        internal static void Run(string arguments, Stream output)
        {
            var info = new ProcessStartInfo("ffmpeg", "-y -loglevel error " + arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            try
            {
                using (var process = Process.Start(info))
                {
                    var error = process.StandardError.ReadToEndAsync();
                    process.StandardOutput.BaseStream.CopyTo(output);
                    process.WaitForExit();
                    if (process.ExitCode != 0)
                    {
                        throw new FFMpegException(process.ExitCode, error.Result);
                    }
                }
            }
            catch (System.ComponentModel.Win32Exception ex)
            {
                throw new FFMpegException(-1, ex.Message);
            }
        }
    }
}

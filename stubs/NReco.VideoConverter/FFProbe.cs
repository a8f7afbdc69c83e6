// Stands in for the NReco.VideoInfo package: runs the ffprobe found on PATH and reads its JSON stream list.
using System.Diagnostics;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace NReco.VideoInfo
{
    public class MediaInfo
    {
        public StreamInfo[] Streams { get; internal set; }

        public class StreamInfo
        {
            public string CodecType { get; internal set; }

            public int Width { get; internal set; }

            public int Height { get; internal set; }
        }
    }

    public class FFProbe
    {
        public MediaInfo GetMediaInfo(string inputFile)
        {
            var info = new ProcessStartInfo("ffprobe", "-v error -print_format json -show_streams \"" + inputFile + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            using (var process = Process.Start(info))
            {
                var json = JObject.Parse(process.StandardOutput.ReadToEnd());
                process.WaitForExit();
                return new MediaInfo
                {
                    Streams = (json["streams"] ?? new JArray()).Select(s => new MediaInfo.StreamInfo
                    {
                        CodecType = (string)s["codec_type"],
                        Width = (int?)s["width"] ?? 0,
                        Height = (int?)s["height"] ?? 0,
                    }).ToArray()
                };
            }
        }
    }
}

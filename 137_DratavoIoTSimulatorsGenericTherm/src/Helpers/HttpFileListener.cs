/*
 * Writes a test file of about 1 MiB into the simulators' state folder, then serves files from that
 * folder over HTTP on port 8080 of the host name resolved for "LocalHost". Listen calls
 * WriteTestFile first and returns without listening if the write fails. Each request is answered
 * with the raw bytes of the named file, or 404 when it is absent, and a failing request is aborted
 * without stopping the loop.
 */
using System;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using Serilog;
using Dratavo.IoT.Common.LocalSettings;

namespace Dratavo.IoT.Simulators.GenericThermal.Helpers;

public class HttpFileListener
{
    private static readonly ILogger Logger = Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

    public void Listen()
    {
        if(!WriteTestFile())
        {
            Logger.Error("Failed to start listener");
            return;
        }

        var listener = new HttpListener();
        try
        {
            var hostName = Dns.GetHostEntry("LocalHost").HostName;
            listener.Prefixes.Add($"http://{hostName}:8080/");
            listener.Start();

            // This loop never ends unless the listener itself throws, so Listen blocks its caller for
            // the life of the listener.
            while (true)
            {
                var context = listener.GetContext();
                var request = context.Request;
                var response = context.Response;

                try
                {
                    // Only the last path segment is kept, so "/logs/test.txt" looks up "test.txt"
                    // directly inside the state folder and subfolders are never reached.
                    var fileName = Path.GetFileName(request.Url!.LocalPath);
                    var stateFolders = Paths.GetSimulatorsStatePath();
                    var completePath = Path.Combine(stateFolders, fileName);

                    if (File.Exists(completePath))
                    {
                        var filePath = completePath;
                        // The whole file is read into memory so its length can be set before any
                        // bytes are written.
                        var fileBytes = File.ReadAllBytes(filePath);

                        response.StatusCode = 200;
                        response.ContentType = "application/octet-stream";
                        response.ContentLength64 = fileBytes.Length;
                        response.OutputStream.Write(fileBytes, 0, fileBytes.Length);
                        response.OutputStream.Flush();
                        response.OutputStream.Close();
                    }
                    else
                    {
                        response.StatusCode = (int)HttpStatusCode.NotFound;
                        response.OutputStream.Close();
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "Failed to handle request");
                    // Abort drops only this connection; the loop goes on to the next request.
                    response.Abort();
                }
            }
        }
        catch (Exception ex)
        {
            // A failure of the listener itself closes it, and it is never restarted here.
            Logger.Error(ex,"Closing listener due to exception");
            listener.Close();
        }
    }

    private bool WriteTestFile()
    {
        var fileName = "test.txt";

        var stateFolder = Paths.GetSimulatorsStatePath();
        var filePath = Path.Combine(stateFolder, fileName);
        var fileSizeInBytes = 1048576;

        var fileContent = "This is a test log file";

        var sb = new StringBuilder();

        // Appends the 23-byte ASCII text until the UTF-8 size reaches 1048576: 45591 appends give
        // 1048593 bytes, so the file is slightly over the target. The byte count is recomputed
        // over the whole string on every pass.
        while (Encoding.UTF8.GetByteCount(sb.ToString()) < fileSizeInBytes)
        {
            sb.Append(fileContent);
        }

        var fileStringAsync = sb.ToString();

        try
        {
            // WriteAllText replaces any existing file, so every call to Listen rewrites it.
            File.WriteAllText(filePath, fileStringAsync);

        }
        catch(Exception ex)
        {
            Logger.Error(ex, "Failed to write test file to {File}", filePath);
            return false;
        }
        Logger.Debug("Wrote test file to {File}", filePath);
        return true;

    }
}

/*
 * Serves files from the simulators state directory over HTTP on port 8080. Listen first writes a
 * test file of about one megabyte into that directory, and it stops early if the write fails. It
 * then blocks the calling thread in an endless loop, answering one request at a time. Each request
 * is mapped to a file by its last path segment and returns either the file's bytes or 404. An
 * error inside a request aborts only that response, while an error outside, such as failing to
 * start, closes the listener and returns.
 */
using System;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using Serilog;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.LocalSettings;

namespace Dratavo.Connect.Simulators.GenericThermal.Helpers
{
    public class HttpFileListener
    {
        private static readonly ILogger Logger = Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

        public void Listen()
        {
            if (!WriteTestFile())
            {
                Logger.Error("Failed to start listener");
                return;
            }

            HttpListener listener = new HttpListener();
            try
            {
                // The prefix uses the host name that DNS resolves for "LocalHost", not the literal
                // "localhost". Only requests matching this prefix reach the loop.
                string hostName = Dns.GetHostEntry("LocalHost").HostName;
                listener.Prefixes.Add($"http://{hostName}:8080/");
                listener.Start();
                while (true)
                {
                    // GetContext blocks until a request arrives, so requests are handled strictly
                    // one after another.
                    HttpListenerContext httpContext = listener.GetContext();
                    HttpListenerRequest request = httpContext.Request;
                    HttpListenerResponse response = httpContext.Response;

                    try
                    {
                        // GetFileName drops every directory part, so "/a/b/test.txt" and
                        // "/test.txt" both look up "test.txt" in the state directory.
                        string fileName = System.IO.Path.GetFileName(request.Url.LocalPath);
                        string filePath = System.IO.Path.Combine(Paths.GetSimulatorsStatePath(), fileName);
                        if (File.Exists(filePath))
                        {
                            byte[] data = File.ReadAllBytes(filePath);
                            response.StatusCode = 200;
                            response.ContentType = "application/octet-stream";
                            response.ContentLength64 = data.Length;
                            response.OutputStream.Write(data, 0, data.Length);
                            response.OutputStream.Flush();
                            response.OutputStream.Close();
                        }
                        else
                        {
                            response.StatusCode = 404;
                            response.OutputStream.Close();
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failed request is dropped; the listener keeps serving the next ones.
                        Logger.Error(ex, "Failed to handle request");
                        response.Abort();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Closing listener due to exception");
                listener.Close();
            }
        }

        /// <summary>
        /// Returns false only when the write fails, and it logs that failure. An existing test.txt
        /// is overwritten.
        /// </summary>
        private bool WriteTestFile()
        {
            string fileName = "test.txt";
            string filePath = System.IO.Path.Combine(Paths.GetSimulatorsStatePath(), fileName);

            // Desired file size of 1MB
            int desiredFileSize = 1024 * 1024;
            // This line is 23 ASCII bytes. The loop stops at the first length of at least
            // 1,048,576 bytes, which is 45,591 copies or 1,048,593 bytes.
            string logLine = "This is a test log file";
            StringBuilder sb = new StringBuilder();

            // Keep appending the log line until the desired file size is reached
            while (Encoding.UTF8.GetByteCount(sb.ToString()) < desiredFileSize)
            {
                sb.Append(logLine);
            }

            // Write the final content to the file
            string fileContent = sb.ToString();

            try
            {
                File.WriteAllText(filePath, fileContent);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Failed to write test file to {File}", filePath);
                return false;
            }
            Logger.Debug("Wrote test file to {File}", filePath);
            return true;
        }
    }
}

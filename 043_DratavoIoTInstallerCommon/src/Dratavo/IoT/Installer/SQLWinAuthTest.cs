/*
 * Tests whether a Windows account can reach a SQL Server database with integrated authentication
 * by running a separate test executable as that account. Its numeric result is read as 1 for
 * success, while other codes map to user-facing messages. A named account is handled by launching
 * the executable with the given domain credentials and reading its exit code. Local System has no
 * password to log on with, so the executable is instead registered as a temporary service,
 * started, and polled for a result file. That service is removed both when it fails to start and
 * after polling ends.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Security;
using System.ServiceProcess;
using System.Threading;
using Serilog;
using Dratavo.IoT.Installer.Common;

namespace Dratavo.IoT.Installer
{
    public class SQLWinAuthTest
    {
        private const string EXTERNAL_TEST_EXE = "Dratavo.IoT.SQLTest.exe";
        private const int ERROR_CODE_BAD_USER_PASS = 1326;
        private const string ServiceName = "SOTICONNECTINS";
        private static readonly ILogger Log = global::Serilog.Log.ForContext(typeof(SQLWinAuthTest));

        /// <summary>
        /// A named account needs a non-blank username and password, or failure is returned before
        /// anything is launched. The Local System branch ignores both values.
        /// </summary>
        public static (bool entireOperationSucceeded, string message) Test(string connStr, bool useLocalSystem, string username, string password)
        {
            if (!useLocalSystem)
            {
                if (string.IsNullOrWhiteSpace(username) || string.IsNullOrWhiteSpace(password))
                {
                    return (false, "You must provide a username and password for the account to be tested.");
                }

                Log.Information("Checking windows auth db access for impersonated user '{TxtUsernameText}'", username);
                Log.Information("With Connection String '{ConnStrConnectionString}'", connStr);
                return RunTestAppAs(username, password, connStr);
            }

            Log.Information("Checking windows auth db access for special 'Local System' account");
            Log.Information("With Connection String '{ConnStrConnectionString}'", connStr);
            Log.Information("By installing a service temporarily");
            return InstallTestServiceAsLocalSystem(connStr);
        }

        public static (bool entireOperationSucceeded, string message) RunTestAppAs(string asUser, string asPassword, string connString)
        {
            try
            {
                // Split username and domain
                var split = asUser.Split('/', '\\');
                var asDomain = "";
                if (split.Length == 2)
                {
                    asDomain = split[0];
                    asUser = split[1];
                }
                else
                {
                    var message = $"'{asUser}' could not be parsed into domain and user";
                    Log.Information(message);
                    return (false, message);
                }

                Log.Information("Testing windows auth connection to DB with user '{AsUser}' from domain '{Domain}' ...", asUser, asDomain);
                Log.Information("  and argument '{ConnString}'", connString);

                // Running under other credentials requires UseShellExecute false. ArgumentList
                // passes the connection string as one argument, quoting its spaces for the child
                // process.
                var startInfo = new ProcessStartInfo
                {
                    FileName = EXTERNAL_TEST_EXE,
                    UserName = asUser,
                    Domain = asDomain,
                    UseShellExecute = false,
                    Password = ConvertToSecureString(asPassword),
                    LoadUserProfile = true,
                    CreateNoWindow = true,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    ArgumentList = { connString },
                };

                var process = new Process { StartInfo = startInfo };

                // Streams the child's output into the installer log line by line, dropping empty
                // lines, including the null that marks the end of the stream.
                process.OutputDataReceived += (sender, e) =>
                {
                    if (!string.IsNullOrEmpty(e.Data))
                    {
                        Log.Information("Output: {EData}", e.Data);
                    }
                };

                process.ErrorDataReceived += (sender, e) =>
                {
                    if (!string.IsNullOrEmpty(e.Data))
                    {
                        Log.Error("Error: {EData}", e.Data);
                    }
                };

                process.Start();
                // Reading begins before WaitForExit so a child that fills its redirected pipes
                // cannot block while the parent waits.
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
                process.WaitForExit();

                var exitCode = process.ExitCode;
                Log.Information("Process exited with code: {ExitCode}", exitCode);

                // Exit code 1 is success; for example, exit code 5 becomes the 'server not found
                // or not reachable' message.
                return exitCode == 1
                    ? (true, "")
                    : (false, GetCodeMessage(exitCode));
            }
            catch (System.ComponentModel.Win32Exception ex) when (ex.NativeErrorCode == ERROR_CODE_BAD_USER_PASS)
            {
                // Native error 1326 while starting the process means the logon failed, so it
                // becomes a credential message instead of the raw exception text.
                Log.Error(ex.Message);
                return (false, "Windows username or password is incorrect");
            }
            catch (Exception ex)
            {
                // Any other failure, such as the test executable not being found, is returned with
                // its exception message unchanged.
                return (false, ex.Message);
            }
        }

        public static (bool entireOperationSucceeded, string message) InstallTestServiceAsLocalSystem(string connString)
        {
            // The test executable and both text files are expected next to the running installer
            // assembly.
            string installDir = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)!;
            var exePath = "\"" + System.IO.Path.Combine(installDir, EXTERNAL_TEST_EXE) + "\"";

            // Base64 output has only letters, digits, '+', '/' and '='. A string like 'Server=x;
            // Integrated Security=true' therefore reaches the service as one argument, with no
            // spaces or semicolons to split the command line.
            var encodedConnectionString = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(connString));
            exePath += " " + encodedConnectionString;

            var logFilePath = System.IO.Path.Combine(installDir, "ServiceLogs.txt");
            var resultFilePath = System.IO.Path.Combine(installDir, "ServiceResult.txt");
            // Clearing an earlier result keeps a stale file from a previous run from being read as
            // this run's answer.
            System.IO.File.Delete(resultFilePath);

            var scCreateResult = Common.SC.Create(ServiceName, "DRATAVO Connect - Installer Check", "Test Local System DB access", exePath, true);
            if (!scCreateResult.Item1)
            {
                return (false, scCreateResult.Item2);
            }

            var controller = ServiceController.GetServices()
                .Where(s => s.ServiceName == ServiceName)
                .FirstOrDefault();

            // If the service cannot be started, it is deleted before returning.
            var result = RobustServiceStarter.StartAndConfirm(controller!);
            if (!result.Success)
            {
                Common.SC.Delete(ServiceName);
                return (false, result.FailMessage);
            }

            // Polls once a second for up to 30000 ms.
            var sw = Stopwatch.StartNew();
            var foundResultFile = false;
            int resultValue = -1;
            try
            {
                while (sw.ElapsedMilliseconds < 30000)
                {
                    if (System.IO.File.Exists(resultFilePath))
                    {
                        // The result file must contain only an integer, and 1 means success as with
                        // the exit code. Other text is treated as not yet written and polled again.
                        string resultText;
                        try
                        {
                            resultText = System.IO.File.ReadAllText(resultFilePath);
                        }
                        catch (System.IO.IOException)
                        {
                            // A read that fails while the service still holds the file is treated
                            // as unfinished content and retried on the next pass.
                            resultText = "";
                        }

                        if (int.TryParse(resultText, out resultValue))
                        {
                            // The service's log file is read only once a parsable result exists,
                            // and is copied into the installer log with the elapsed time.
                            var logs = System.IO.File.ReadAllText(logFilePath);
                            Log.Information("result from service in {SwElapsedMilliseconds}ms: {Logs}", sw.ElapsedMilliseconds, logs);
                            foundResultFile = true;
                            break;
                        }
                    }

                    Thread.Sleep(1000);
                }
            }
            finally
            {
                // Cleanup runs even if polling throws. The inner finally deletes the service even
                // when stopping it throws, for example because the service has already stopped.
                try
                {
                    controller!.Stop();
                    // If the service has not stopped within 5 seconds the wait throws, and the
                    // delete below still runs.
                    controller.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromMilliseconds(5000));
                }
                finally
                {
                    Common.SC.Delete(ServiceName);
                }
            }

            if (!foundResultFile)
            {
                Log.Error("Service did not produce result file after 10 seconds");
                return (false, "Service did not write files after 10 seconds");
            }

            // The value is read the same way as an exit code: 1 is success, and anything else goes
            // through GetCodeMessage.
            return resultValue == 1
                ? (true, "")
                : (false, GetCodeMessage(resultValue));
        }

        /// <summary>
        /// Copies the password character by character into the SecureString that
        /// ProcessStartInfo.Password takes, then locks it read-only. An empty password gives an
        /// empty SecureString.
        /// </summary>
        private static SecureString ConvertToSecureString(string password)
        {
            var securePassword = new SecureString();
            foreach (char c in password)
            {
                securePassword.AppendChar(c);
            }
            securePassword.MakeReadOnly();
            return securePassword;
        }

        private static string GetCodeMessage(int code)
        {
            // Codes 2 to 7 have fixed messages. Any other value falls through to the generic text
            // with the number, e.g. 9 gives 'An error code 9 occurred'.
            return code switch
            {
                2 => "An error occurred connecting to the databsae. See logs for more information.",
                3 => "Arguments supplied were incorrect. See logs for more information.",
                4 => "This user does not have sufficient access to the database. See logs for more information.",
                5 => "Database server not found or not reachable. See logs for more information.",
                6 => "Login attempted from untrusted domain. See logs for more information.",
                7 => "The account is disabled. See logs for more information.",
                _ => $"An error code {code} occurred. See logs for more information."
            };
        }
    }
}

/*
 * Checks whether a Windows account can reach a database with integrated security by running an
 * external test executable as that account and turning its integer result into a (success,
 * message) tuple. For a named user, the tool is started directly with that user's credentials, and
 * its stdout and stderr are streamed into the log. For Local System, the tool is registered as a
 * temporary service that takes a Base64-encoded connection string, and the code polls for the
 * numeric result file the service writes. In both paths a code of 1 means success, and any other
 * code goes through GetCodeMessage. The service is deleted if its start fails, or in a finally
 * block once it has started.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;
using System.ServiceProcess;
using System.Security;
using System.Text;
using Serilog;
using Dratavo.Connect.Installer.Common;

namespace Dratavo.Connect.Installer;

internal class SQLWinAuthTest
{
	private const string EXTERNAL_TEST_EXE = "Dratavo.Connect.SQLTest.exe";
	/// <summary>
	/// Compared with Win32Exception.NativeErrorCode when starting the process under the supplied
	/// credentials fails, so a logon failure gets a friendlier message.
	/// </summary>
	private const int ERROR_CODE_BAD_USER_PASS = 1326;
	private const string ServiceName = "SOTICONNECTINS";
	/// <summary>
	/// With the one-second sleep between polls, this allows roughly 30 reads of the result file.
	/// </summary>
	private const int MaxWaitServiceMs = 30000;

	private static readonly ILogger Log = Serilog.Log.ForContext(typeof(SQLWinAuthTest));

	/// <summary>
	/// Local System is tested through a short-lived service, any other account by running the
	/// helper tool as that user.
	/// </summary>
	public static (bool success, string message) Test(string connString, bool asLocalSystem, string asUser, string asPassword) =>
		asLocalSystem ? InstallTestServiceAsLocalSystem(connString) : RunTestAppAs(asUser, asPassword, connString);

	public static (bool success, string message) RunTestAppAs(string asUser, string asPassword, string connString)
	{
		try
		{
			// Split domain from user
			var parts = asUser.Split('/', '\\');
			var domain = "";
			if (parts.Length == 2)
			{
				domain = parts[0];
				asUser = parts[1];
			}
			else
			{
				var m = $"'{asUser}' could not be parsed into domain and user";
				Log.Information(m);
				return (false, m);
			}

			Log.Information($"Testing windows auth connection to DB with user '{asUser}' from domain '{domain}' ...");
			Log.Information($"  and argument '{connString}'");

			// configure the process start info
			var processInfo = new ProcessStartInfo
			{
				FileName = EXTERNAL_TEST_EXE,
				UserName = asUser,
				Domain = domain,
				UseShellExecute = false,
				Password = ConvertToSecureString(asPassword),
				LoadUserProfile = true,
				CreateNoWindow = true,
				RedirectStandardOutput = true,
				RedirectStandardError = true,
				Arguments = "\"" + connString + "\""
			};
			var process = new Process
			{
				StartInfo = processInfo
			};
			process.OutputDataReceived += (_, e) =>
			{
				if (!string.IsNullOrEmpty(e.Data)) Log.Information("Output: " + e.Data);
			};
			process.ErrorDataReceived += (_, e) =>
			{
				if (!string.IsNullOrEmpty(e.Data)) Log.Error("Error: " + e.Data);
			};

			// Start process
			process.Start();
			// Reading both redirected streams asynchronously keeps the child from stalling on a
			// full pipe buffer while WaitForExit blocks.
			process.BeginOutputReadLine();
			process.BeginErrorReadLine();

			// Wait for process to finish
			process.WaitForExit();

			var code = process.ExitCode;
			Log.Information($"Process exited with code: {code}");

			// The test tool reports success with exit code 1, not 0.
			if (code == 1) return (true, "");

			return (false, GetCodeMessage(code));
		}
		catch (Win32Exception aw) when (aw.NativeErrorCode == ERROR_CODE_BAD_USER_PASS)
		{
			Log.Error(aw.Message);
			return (false, "Windows username or password is incorrect");
		}
		catch (Exception ex)
		{
			return (false, ex.Message);
		}
	}

	public static (bool success, string message) InstallTestServiceAsLocalSystem(string connString)
	{
		// install service and start it
		var cd = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
		var exe = "\"" + Path.Combine(cd, EXTERNAL_TEST_EXE) + "\"";
		// Base64 turns quotes, spaces and semicolons into one safe command-line token for the
		// service.
		var b64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(connString));
		exe = exe + " " + b64;
		var logsFile = Path.Combine(cd, "ServiceLogs.txt");
		var resultFile = Path.Combine(cd, "ServiceResult.txt");
		// Removes a result left by an earlier run, so the polling loop cannot read a stale code.
		File.Delete(resultFile);
		var res = SC.Create(ServiceName, "DRATAVO Connect - Installer Check", "Test Local System DB access", exe, true);
		if (!res.Item1) return (false, res.Item2);
		// The result file is polled once a second for up to 30 seconds; text that does not parse as
		// an integer yet is polled again.
		var service = ServiceController.GetServices().Where(s => s.ServiceName == ServiceName).FirstOrDefault();
		var d = RobustServiceStarter.StartAndConfirm(service);
		if (!d.Success)
		{
			SC.Delete(ServiceName);
			return (false, d.FailMessage);
		}

		// wait up for the file show up
		var sw = Stopwatch.StartNew();
		var foundFile = false;
		var codeReturned = -1;
		try
		{
			while (sw.ElapsedMilliseconds < MaxWaitServiceMs)
			{
				string resultText;
				try
				{
					// The file may still be open for writing by the service, so an IOException
					// counts as "not ready yet" and the loop keeps polling, just as it does for a
					// missing or empty file.
					resultText = File.Exists(resultFile) ? File.ReadAllText(resultFile) : "";
				}
				catch (IOException)
				{
					resultText = "";
				}

				// A failed TryParse sets codeReturned to 0, so its value is only used after
				// foundFile is true.
				if (int.TryParse(resultText, out codeReturned))
				{
					var logs = File.ReadAllText(logsFile);
					Log.Information($"result from service in {sw.ElapsedMilliseconds}ms: {logs}");
					foundFile = true;
					break;
				}

				// Wait for a moment before checking again
				Thread.Sleep(1000);
			}
		}
		finally
		{
			// The inner finally still deletes the service if Stop throws, or if the 5-second
			// WaitForStatus times out.
			try
			{
				// stop
				service.Stop();
				service.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromMilliseconds(5000));
			}
			finally
			{
				SC.Delete(ServiceName);
			}
		}
		if (!foundFile)
		{
			Log.Error($"Service did not produce result file after {MaxWaitServiceMs / 1000} seconds");
			return (false, $"Service did not write files after {MaxWaitServiceMs / 1000} seconds");
		}

		if (codeReturned == 1) return (true, "");
		return (false, GetCodeMessage(codeReturned));
	}

	/// <summary>
	/// ProcessStartInfo.Password needs a SecureString, so the characters are copied in one by one
	/// and then locked read-only.
	/// </summary>
	private static SecureString ConvertToSecureString(string password)
	{
		var secureString = new SecureString();
		foreach (var c in password)
			secureString.AppendChar(c);

		secureString.MakeReadOnly();
		return secureString;
	}

	/// <summary>
	/// Codes 2 to 7 get specific texts, and any other code, for example 9, gives "An error code 9
	/// occurred...".
	/// </summary>
	private static string GetCodeMessage(int code)
	{
		switch (code)
		{
			case 2:
				return "An error occurred connecting to the databsae. See logs for more information.";
			case 3:
				return "Arguments supplied were incorrect. See logs for more information.";
			case 4:
				return "This user does not have sufficient access to the database. See logs for more information.";
			case 5:
				return "Database server not found or not reachable. See logs for more information.";
			case 6:
				return "Login attempted from untrusted domain. See logs for more information.";
			case 7:
				return "The account is disabled. See logs for more information.";
		}

		return $"An error code {code} occurred. See logs for more information.";
	}
}

#region

using System;
using System.IO;
using System.ServiceProcess;
using System.Threading.Tasks;
using System.Windows;
using CloudLinkAdminUtility.Views;

#endregion

namespace CloudLinkAdminUtility.Utils
{
	/// <summary>
	/// Provides utility methods for the Cloud Link administration.
	/// </summary>
	internal static class AdminUtils
	{
		#region Fields

		/// <summary>
		/// Gets the log path.
		/// </summary>
		internal static string logPath { get; private set; }

		#endregion

		#region Constructors

		static AdminUtils()
		{
			// This is the common application data folder, the same for every Windows user.
			logPath = Path.Combine(
				Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
				"DRATAVO",
				"CloudLink");
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Processes the specified exception by appending the exception details to an error log file.
		/// </summary>
		/// <param name="e">The exception to be processed.</param>
		public static void ProcessError(Exception e)
		{
			try
			{
				// CreateDirectory has no effect when the folder already exists.
				Directory.CreateDirectory(logPath);
				File.AppendAllText(
					Path.Combine(logPath, "admin-utility.error"),
					$"{Environment.NewLine}{e}{Environment.NewLine}");
			}
			catch (Exception ex)
			{
				// If writing the log fails, both the original exception and the logging failure
				// are shown, so neither is lost.
				MessageBox.Show(
					$"[ERROR]{Environment.NewLine}{e}{Environment.NewLine}{ex}",
					"Error",
					MessageBoxButton.OK,
					MessageBoxImage.Error);
			}
		}

		/// <summary>
		/// Shows the restart service dialog.
		/// </summary>
		public static void ShowRestartServiceDialog()
		{
			var progressDialog = new ProgressDialog(Application.Current.MainWindow);
			// ShowDialog blocks until the progress dialog closes.
			progressDialog.ShowDialog();
		}

		#endregion

		#region Service Methods

		/// <summary>
		/// Restarts the CloudLink service.
		/// </summary>
		/// <returns>A task representing the asynchronous operation.</returns>
		public static async Task RestartCloudLinkService()
		{
			// Must match the installed service name, the same value as MainModel.AgentServiceName.
			ServiceController cloudLinkService = new("CloudLink Agent Service");
			// Only a service in one of these states is restarted. Stopped or StopPending leave it
			// untouched, so a stopped service is never started here.
			if (cloudLinkService.Status is ServiceControllerStatus.Running or ServiceControllerStatus.StartPending or ServiceControllerStatus.ContinuePending or ServiceControllerStatus.PausePending or ServiceControllerStatus.Paused)
			{
				try
				{
					cloudLinkService.Stop();
					// Stop and WaitForStatus block the calling thread for up to 5 s. If the wait
					// times out, an exception skips Start.
					cloudLinkService.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(5));
					// ConfigureAwait(true) resumes on the captured UI context, which the
					// MessageBox calls below need.
					await Task.Delay(1000).ConfigureAwait(true);
					cloudLinkService.Start();
					// Waits up to 10 s more for Running.
					cloudLinkService.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(10));
				}
				catch (System.TimeoutException)
				{
					MessageBox.Show(string.Format("Service did not restart within a reasonable amount of time. Please manually restart {0} in windows services.", "CloudLink Agent Service"), "Error", MessageBoxButton.OK, MessageBoxImage.Error);
				}
				catch (Exception ex)
				{
					MessageBox.Show(string.Format("General Exception {0}. Please manually restart {1} in windows services.", ex.Message, "CloudLink Agent Service"), "Error", MessageBoxButton.OK, MessageBoxImage.Error);
				}
			}
		}

		#endregion
	}
}

using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.ServiceProcess;

namespace CloudLinkAdminUtility.Utils.ServiceInstaller
{
	/// <summary>
	/// Installs, starts and removes a Windows service through the Service Control Manager (advapi32).
	/// </summary>
	public static class ServiceInstaller
	{
		/// <summary>
		/// The service type given to CreateService: the service runs alone in its own process.
		/// </summary>
		private const int ServiceWin32OwnProcess = 0x00000010;

		[DllImport("advapi32.dll", EntryPoint = "OpenSCManagerW", CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern IntPtr OpenSCManager(string machineName, string databaseName, ScmAccessRights desiredAccess);

		[DllImport("advapi32.dll", EntryPoint = "OpenServiceW", CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern IntPtr OpenService(IntPtr hScManager, string serviceName, ServiceAccessRights desiredAccess);

		[DllImport("advapi32.dll", EntryPoint = "CreateServiceW", CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern IntPtr CreateService(IntPtr hScManager, string serviceName, string displayName, ServiceAccessRights desiredAccess,
			int serviceType, ServiceBootFlag startType, ServiceError errorControl, string binaryPathName, string loadOrderGroup,
			IntPtr tagId, string dependencies, string serviceStartName, string password);

		[DllImport("advapi32.dll", SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		private static extern bool CloseServiceHandle(IntPtr hScObject);

		[DllImport("advapi32.dll", SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		private static extern bool DeleteService(IntPtr hService);

		public static bool ServiceIsInstalled(string serviceName)
		{
			// Connect is enough to look a service up; OpenScManager throws rather than returning a
			// zero handle.
			IntPtr scm = OpenScManager(ScmAccessRights.Connect);
			try
			{
				IntPtr service = OpenService(scm, serviceName, ServiceAccessRights.QueryStatus);
				// Any failure to open the service, not just its absence, is reported as not
				// installed.
				if (service == IntPtr.Zero)
				{
					return false;
				}

				CloseServiceHandle(service);
				return true;
			}
			finally
			{
				CloseServiceHandle(scm);
			}
		}

		/// <summary>
		/// Installs the executable as an automatically started service (if not installed yet) and starts it.
		/// </summary>
		public static void InstallAndStart(string serviceName, string displayName, string fileName)
		{
			IntPtr scm = OpenScManager(ScmAccessRights.AllAccess);
			try
			{
				IntPtr service = OpenService(scm, serviceName, ServiceAccessRights.AllAccess);
				// An existing service is kept as it is; its display name, start type and path are
				// not updated.
				if (service == IntPtr.Zero)
				{
					// The path is quoted so a path with spaces is read as one executable. A null
					// account name makes the service run as LocalSystem.
					service = CreateService(scm, serviceName, displayName, ServiceAccessRights.AllAccess, ServiceWin32OwnProcess,
						ServiceBootFlag.AutoStart, ServiceError.Normal, "\"" + fileName + "\"", null, IntPtr.Zero, null, null, null);
				}

				// Covers a failed CreateService. GetLastWin32Error is read at once, before another
				// call can overwrite the error.
				if (service == IntPtr.Zero)
				{
					throw new Win32Exception(Marshal.GetLastWin32Error(), "Failed to install service.");
				}

				CloseServiceHandle(service);
			}
			finally
			{
				CloseServiceHandle(scm);
			}

			// This runs after the SCM handles are closed. WaitForStatus throws if the service is
			// not running within 30 seconds.
			using (var controller = new ServiceController(serviceName))
			{
				if (controller.Status != ServiceControllerStatus.Running)
				{
					controller.Start();
					controller.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(30));
				}
			}
		}

		/// <summary>
		/// Stops the service if it runs and deletes it; an absent service is left alone.
		/// </summary>
		public static void Uninstall(string serviceName)
		{
			IntPtr scm = OpenScManager(ScmAccessRights.AllAccess);
			try
			{
				IntPtr service = OpenService(scm, serviceName, ServiceAccessRights.AllAccess);
				if (service == IntPtr.Zero)
				{
					return;
				}

				try
				{
					using (var controller = new ServiceController(serviceName))
					{
						// Stopped first because deleting a running service only marks it, and it
						// stays until it stops.
						if (controller.Status != ServiceControllerStatus.Stopped)
						{
							controller.Stop();
							controller.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(30));
						}
					}

					if (!DeleteService(service))
					{
						throw new Win32Exception(Marshal.GetLastWin32Error(), "Could not delete service.");
					}
				}
				finally
				{
					// Closed even when stop or delete throws; a marked service goes away once its
					// last handle is closed.
					CloseServiceHandle(service);
				}
			}
			finally
			{
				CloseServiceHandle(scm);
			}
		}

		private static IntPtr OpenScManager(ScmAccessRights rights)
		{
			IntPtr scm = OpenSCManager(null, null, rights);
			if (scm == IntPtr.Zero)
			{
				throw new Win32Exception(Marshal.GetLastWin32Error(), "Could not connect to service control manager.");
			}

			return scm;
		}
	}
}

/*
 * Locates the build and hosting tools a developer setup needs and checks that they exist. A static
 * constructor reads the MSBuild tools folder from the local machine registry and derives the
 * server source root and service executable from the folder the assembly was loaded from. Any
 * failure there is swallowed, leaving those properties null. VerifyDevEnvironment then checks
 * MSBuild, the runtime folder, sc.exe and the source tree in that order, returning false at the
 * first miss.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace Dratavo.HelpDesk.Utility.Admin.Experimental
{
    /// <summary>
    /// Provides information related to the current development environment.
    /// </summary>
    public static class DevEnvironment
    {
        // Fields
        private static string MsBuildRegistryKey;

        // Static constructor
        static DevEnvironment()
        {
            MsBuildRegistryKey = @"SOFTWARE\Microsoft\MSBuild\ToolsVersions\14.0";

            try
            {
                RegistryKey msBuild = Registry.LocalMachine.OpenSubKey(MsBuildRegistryKey);               

                if (msBuild != null)
                {
                    MsBuildPath = msBuild.GetValue("MSBuildToolsPath", string.Empty) as string;
                    // Plain concatenation assumes the registry value ends with a backslash; if the
                    // value is absent, the empty default yields just "MSBuild.exe", which
                    // File.Exists resolves against the current directory.
                    MsBuildPath += "MSBuild.exe";
                }

                var uri = new UriBuilder(typeof(ViewModels.DatabaseViewModel).Assembly.CodeBase);
                // UnescapeDataString turns escapes such as %20 back into spaces before walking
                // five folders up; FullName keeps the trailing separator that later concatenations
                // rely on.
                ServerCodePath = new DirectoryInfo(Path.GetDirectoryName(Uri.UnescapeDataString(uri.Path)) + @"\..\..\..\..\..\").FullName;
                ServiceExePath = new FileInfo(ServerCodePath + @"Hosting\Service\bin\Debug\Dratavo.ValraNix.Hosting.Service.exe").FullName;
            }
            catch
            {             
            }
        }

        // Properties
        public static string MsBuildPath { get; private set; }
        public static string ServerCodePath { get; private set; }
        public static string ServiceExePath { get; private set; }
        public static string DotNetFrameworkPath { get { return RuntimeEnvironment.GetRuntimeDirectory(); } }
        public static string ScPath { get { return Path.Combine(Environment.SystemDirectory, "sc.exe"); } }        

        // Methods

        /// <summary>
        /// Verify to see if the current dev environment is valid (MsBuild.exe can be found).
        /// </summary>
        /// <param name="logErrors"><c>True</c> to log the errors if any.</param>
        public static bool VerifyDevEnvironment(bool logErrors = true)
        {
            // Each failed check returns at once, so a call reports at most one error.
            if (string.IsNullOrEmpty(MsBuildPath) || !File.Exists(MsBuildPath))
            {
                if (logErrors)
                {
                    Console.WriteLine("[ERROR] Can't find MsBuild.exe");
                }

                return false;
            }

            if (string.IsNullOrEmpty(DotNetFrameworkPath))
            {
                if (logErrors)
                {
                    Console.Write("[ERROR] Can't find .NET Framework folder");
                }

                return false;
            }

            if (!File.Exists(ScPath))
            {
                if (logErrors)
                {
                    Console.Write("[ERROR] Can't find the path to sc.exe");
                }

                return false;
            }

            // A valid root must contain both Service and Hosting subfolders.
            if (string.IsNullOrEmpty(ServerCodePath) || !Directory.Exists(ServerCodePath) || !Directory.Exists(ServerCodePath + @"Service\") || !Directory.Exists(ServerCodePath + @"Hosting\"))
            {
                if (logErrors)
                {
                    Console.WriteLine("[ERROR] Not a valid HD dev environment");
                }

                return false;
            }

            return true;
        }
    }
}

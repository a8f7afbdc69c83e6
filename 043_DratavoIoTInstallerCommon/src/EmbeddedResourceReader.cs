/*
 * Loads an assembly, either the entry assembly or one from a file path, and reads two embedded
 * resources from it: a zipped payload and a build info text file. Both load methods store the
 * assembly in a field and then check it, so a load has to succeed before the getters are used.
 * Resources are found by the ending of their manifest names. The build info text is split into
 * key=value lines and mapped onto a BuildInfo.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Dratavo.IoT.NetStandardCommon.Extensions;
using log4net;

namespace Dratavo.IoT.Installer.Common
{
    public class EmbeddedResourceReader
    {
        private const string BUILDINFOFILENAME = "BuildInfo.txt";
        private const string BUILTPAYLOADFILENAME = "InstallerFiles.zip";
        /// <summary>
        /// Payload streams of this length or less fail IsValid, so a zip with no entries (22 bytes
        /// under the ZIP format) is rejected.
        /// </summary>
        private const int SIZEOFEMPTYPAYLOAD = 22;

        private static readonly ILog Log = LogManager.GetLogger("EmbeddedResourceReader");

        /// <summary>
        /// Set by either TryLoad method; every other member dereferences it, so calling one before
        /// a load throws NullReferenceException.
        /// </summary>
        private Assembly assembly;

        public EmbeddedResourceReader()
        {
        }

        public bool TryLoadEntryAssembly()
        {
            try
            {
                assembly = Assembly.GetEntryAssembly();
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                return false;
            }

            return IsValid();
        }

        public bool TryLoadAssemblyFromFile(string assemblyFileName)
        {
            try
            {
                assembly = Assembly.LoadFrom(assemblyFileName);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                return false;
            }

            return IsValid();
        }

        public string GetBuildInfoRaw()
        {
            string result = null;

            using (Stream stream = assembly.GetManifestResourceStream(GetFullName(BUILDINFOFILENAME)))
            {
                using (StreamReader output = new StreamReader(stream))
                {
                    result = output.ReadToEnd();
                }
            }

            return result;
        }

        public BuildInfo GetBuildInfoParsed()
        {
            BuildInfo result = new BuildInfo();

            string rawData = GetBuildInfoRaw();
            Dictionary<string, string> dict = new Dictionary<string, string>();

            using (StringReader reader = new StringReader(rawData))
            {
                string line = reader.ReadLine();
                while (line != null)
                {
                    if (line.Contains("="))
                    {
                        // The text before the first '=' becomes the key, lowercased, and the next
                        // piece becomes the value; for example "BuildNumber=42" gives
                        // "buildnumber" and "42". A repeated key keeps the value from its last
                        // line.
                        string[] kvp = line.Split('=');
                        string key = kvp[0].ToLower();
                        string val = kvp[1];
                        dict[key] = val;
                    }

                    line = reader.ReadLine();
                }
            }

            // Lookups use lowercased property names to match the lowercased keys, so "GitHash" and
            // "githash" in the file both fill GitHash.
            result.BuildNumber = dict.GetOrDefault(nameof(result.BuildNumber).ToLower());
            result.GitBranch = dict.GetOrDefault(nameof(result.GitBranch).ToLower());
            result.GitHash = dict.GetOrDefault(nameof(result.GitHash).ToLower());
            result.VersionNumber = dict.GetOrDefault(nameof(result.VersionNumber).ToLower());

            return result;
        }

        /// <summary>
        /// Each call opens a new resource stream, and the caller owns it.
        /// </summary>
        public Stream GetPayloadAsMemoryStream()
        {
            return assembly.GetManifestResourceStream(GetFullName(BUILTPAYLOADFILENAME));
        }

        private bool IsValid()
        {
            string[] names = assembly.GetManifestResourceNames();

            Log.Debug($"{names.Length} resource names found");

            if (GetFullName(BUILTPAYLOADFILENAME) == null)
            {
                Log.Error($"Missing {BUILTPAYLOADFILENAME}");
                return false;
            }

            // This check comes after the name check because GetFullName returns null when no
            // resource name ends with the payload file name.
            if (GetPayloadAsMemoryStream().Length <= SIZEOFEMPTYPAYLOAD)
            {
                Log.Error($"Size too small: {GetPayloadAsMemoryStream().Length}");
                return false;
            }

            if (GetFullName(BUILDINFOFILENAME) == null)
            {
                Log.Error($"Missing {BUILDINFOFILENAME}");
                return false;
            }

            return true;
        }
        /// <summary>
        /// Suffix match, so a namespaced name such as "X.BuildInfo.txt" resolves; with several
        /// matches the first name listed wins.
        /// </summary>
        private string GetFullName(string simpleName)
        {
            return assembly.GetManifestResourceNames().FirstOrDefault(n => n.EndsWith(simpleName));
        }
    }
}

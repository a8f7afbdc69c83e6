using System;
using System.IO;
using System.Reflection;

namespace Dratavo.Utilities.Extensions
{
	/// <summary>
	/// File-system path of a loaded assembly.
	/// </summary>
	public static class AssemblyExtensions
	{
		/// <summary>
		/// The local path of the assembly's file, or null for an assembly loaded from bytes.
		/// </summary>
		public static string GetLocalPath(this Assembly assembly)
		{
			if (assembly == null)
			{
				throw new ArgumentNullException(nameof(assembly));
			}

			return string.IsNullOrEmpty(assembly.Location) ? null : Path.GetFullPath(assembly.Location);
		}
	}
}

using System.Reflection;
using System.Runtime.CompilerServices;

[assembly: AssemblyTitle("Dratavo.CloudLink.NET.Core")]
[assembly: AssemblyDescription("DRATAVO's gRPC platform.")]

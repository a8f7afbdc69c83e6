using System.Reflection;
using System.Resources;
using System.Runtime.CompilerServices;

[assembly: AssemblyCompany("DRATAVO Inc.")]
[assembly: AssemblyProduct("CloudLink")]
[assembly: AssemblyCulture("")]
[assembly: NeutralResourcesLanguage("en-US")]

using System;
using System.Runtime.CompilerServices;
using System.Diagnostics.CodeAnalysis;

namespace Dratavo.Connect.SemanticEngine.Conversions.Converters
{
    /// <summary>
    /// Converter class that returns the supplied value without any conversion
    /// </summary>
  internal class NoConversion : Converter
  {
    public NoConversion(string name):
      base(name)
    {
    }

    public override object Execute(string[] args)
    {
      if (args == null || args.Length == 0)
        return null;
      return args[0];
    }

  }
}

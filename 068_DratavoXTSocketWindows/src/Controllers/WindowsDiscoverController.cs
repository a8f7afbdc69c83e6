using Dratavo.XTSocket.Common.Interfaces;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Dratavo.XTSocket.Windows.Controllers;

/// <summary>
/// Every producer owns a pipe named "net.dratavo.{progId}", so the pipe list names the producers.
/// </summary>
internal class WindowsDiscoverController : IDiscoverController
{
    private const string PipeRoot = @"\\.\pipe\";
    private const string Prefix = "net.dratavo.";

    public IEnumerable<string> ActiveProducers()
    {
        return Directory.GetFiles(PipeRoot)
            .Select(path => path.Substring(PipeRoot.Length))
            .Where(name => name.StartsWith(Prefix, StringComparison.Ordinal))
            .Select(name => name.Substring(Prefix.Length))
            .ToList();
    }
}

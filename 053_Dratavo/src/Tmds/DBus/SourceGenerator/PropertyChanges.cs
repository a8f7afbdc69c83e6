/*
 * Holds the typed properties plus the names reported as changed and invalidated. Each check is a
 * linear, exact-match search of its array.
 */
using System;
using Tmds.DBus.Protocol;

namespace Tmds.DBus.SourceGenerator;

internal record PropertyChanges<TProperties>(TProperties Properties, string[] Invalidated, string[] Changed)
{
    public bool HasChanged(string property) => Array.IndexOf(Changed, property) != -1;
    public bool IsInvalidated(string property) => Array.IndexOf(Invalidated, property) != -1;
}

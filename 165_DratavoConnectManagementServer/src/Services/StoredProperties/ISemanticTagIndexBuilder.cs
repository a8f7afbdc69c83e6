/*
 * Declares a builder for a dictionary that maps a (string, int) tuple key to an int id.
 */
using System;
using System.Collections.Generic;

namespace Dratavo.Connect.ManagementServer.Services.StoredProperties
{
    public interface ISemanticTagIndexBuilder
    {
        Dictionary<Tuple<string, int>, int> BuildIndexForSerialNumberToDeviceId();
    }
}

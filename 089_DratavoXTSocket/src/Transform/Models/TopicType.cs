/*
 * Topic kinds that reuse FeatureType's numbers: EVENT 50, FEATURE_PLUGIN_EVENT 51.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Dratavo.XTSocket.Transform.Models
{
    public enum TopicType
    {
        EVENT = 50,
        FEATURE_PLUGIN_EVENT = 51
    }
}

using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace Dratavo.NetStandard.Json
{
    /// <summary>
    ///     Builder for JSON update operations on <see cref="JObject"/>.
    ///     Provides possibility to build update pipeline with various JSON paths. 
    /// </summary>
    public interface IJsonModificationBuilder
    {
        /// <summary>
        ///     Adds custom modification to JSON object on specified path.
        /// </summary>
        /// <param name="modifier"> Action modifying <see cref="JObject"/>. </param>
        /// <param name="jsonPath"> JSON path. </param>
        /// <returns> <see cref="IJsonModificationBuilder"/> with added modifier. </returns>
        IJsonModificationBuilder Add(Action<JObject> modifier, IEnumerable<string> jsonPath);

        /// <summary>
        ///     Applies updates stored in builder to provided <see cref="JObject"/>.
        /// </summary>
        /// <param name="json"> Target json. </param>
        void ApplyModifications(JObject json);
    }
}

using System;
using System.Collections.Generic;

namespace Dratavo.Connect.SemanticEngine.Conversions
{
    /// <summary>
    /// Interface representing a script store
    /// </summary>
    /// <typeparam name="TScript">Type of Script</typeparam>
    public interface IScriptsStore<TScript>
    {
        /// <summary>
        /// Name of this instance of the Store
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Method to add a script to the store
        /// </summary>
        /// <param name="script">Script</param>
        public void Add(TScript script);

        /// <summary>
        /// Method to try and get a plugin
        /// </summary>
        /// <param name="name">Script's Name</param>
        /// <param name="script">(OUT) Requested Script, null if not present</param>
        /// <returns>True/False based on successful fetch</returns>
        public bool TryGet(string name, out TScript? script);

        /// <summary>
        /// Method to return all scripts
        /// </summary>
        /// <returns><see cref="IEnumerable{TScript}"/></returns>
        public IEnumerable<TScript> GetAll();
    }
}

namespace Dratavo.HelpDesk.Framework.SelfHost
{
    using System.Collections.Generic;
    using System.Reflection;
    using System.Web.Http.Dispatcher;
    /// <summary>
    /// the assembly resolver. It is used to load all the assemblies of the HC Framework with the service host 
    /// </summary>
    public class AssemblyResolver : DefaultAssembliesResolver
    {
        #region Constructors and Destructors
        /// <summary>
        /// initializes a new instance of the <see cref="AssemblyResolver"/> class.
        /// </summary>
        /// <param name="assemblies">
        /// The assemblies.
        /// </param>
        public AssemblyResolver(ICollection<Assembly> assemblies)
        {
            // The collection is stored as given, not copied, so later changes to it by the caller
            // show up in what Web API sees when it scans for controllers.
            Assemblies = assemblies;
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the assemblies.
        /// </summary>
        private ICollection<Assembly> Assemblies { get; set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Get all the assemblies
        /// </summary>
        /// <returns>list of assembly</returns>
        public override ICollection<Assembly> GetAssemblies()
        {
            // Replaces the default scan of the app domain, so only controllers in these assemblies
            // are discovered.
            return Assemblies;
        }

        #endregion
    }
}

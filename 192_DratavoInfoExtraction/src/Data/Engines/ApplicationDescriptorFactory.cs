using Dratavo.InfoExtraction.Data.ModernAppInfoExtractionLogic;
using Dratavo.InfoExtraction.Interfaces;
using Dratavo.InfoExtraction.Models;

namespace Dratavo.InfoExtraction.Data.Engines
{
    /// <summary>
    ///     Factory class to instancite one of the four engines (appxXap, exeDll, msiPs1, package)
    /// </summary>
    public static class ApplicationDescriptorFactory
    {
        /// <summary>
        ///     Generic method that creates one of four implementations based on enumeration value
        /// </summary>
        /// <param name="engineType">Engine type input</param>
        /// <returns>Implementation</returns>
        public static IFullApplicationDescription CreateApplicationDescriptorEngine(EngineType engineType)
        {
            // Each engine is created on its first request and the same instance is returned to
            // every later caller.
            switch (engineType)
            {
                case EngineType.AppxAndXap:
                    // Only this engine takes a dependency, and that dependency is built once
                    // together with it.
                    return _modernApplicationDescriptorEngine ?? (_modernApplicationDescriptorEngine = new GetAppDescriptionAppxXap(new WindowsModernApplicationServiceEngine()));
                case EngineType.ExeAndDll:
                    return _portableExecutableApplicationDescriptorEngine ??
                           (_portableExecutableApplicationDescriptorEngine = new GetAppDescriptionExeDll());
                case EngineType.MsiAndPs1:
                    return _msiPsApplicationDescriptorEngine ?? (_msiPsApplicationDescriptorEngine = new GetAppDescriptionMsiPs1());
                case EngineType.PackageBased:
                    return _packageApplicationDescriptorEngine ?? (_packageApplicationDescriptorEngine = new GetAppDescriptionFromPackage());
            }               

            // Any other value, including an integer cast to EngineType, gives null, so callers
            // must check the result.
            return null;
        }

        /// <summary>
        ///     Cached instance of the appx and xap engine
        /// </summary>
        private static IFullApplicationDescription _modernApplicationDescriptorEngine;

        /// <summary>
        ///     Cached instance of the portable executable engine
        /// </summary>
        private static IFullApplicationDescription _portableExecutableApplicationDescriptorEngine;

        /// <summary>
        ///     Cached instance of the package based engine
        /// </summary>
        private static IFullApplicationDescription _packageApplicationDescriptorEngine;

        /// <summary>
        ///     Cached instance of the msi and ps1 engine
        /// </summary>
        private static IFullApplicationDescription _msiPsApplicationDescriptorEngine;
    }
}

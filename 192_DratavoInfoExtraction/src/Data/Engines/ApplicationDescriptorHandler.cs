using System;
using System.IO;
using Dratavo.InfoExtraction.Interfaces;
using Dratavo.InfoExtraction.Models;

namespace Dratavo.InfoExtraction.Data.Engines
{
    /// <summary>
    ///     Handler which choses the correct method based on the input fileName extension
    /// </summary>
    public class ApplicationDescriptorHandler : FullApplicationDescription
    {
        /// <summary>
        ///     Private variable of the IFullApplicationDescription interface - Modern Application
        /// </summary>
        private readonly IFullApplicationDescription _applicationDescriptionAppxXap;

        /// <summary>
        ///     Private variable of the IFullApplicationDescription interface - Portable Executable
        /// </summary>
        private readonly IFullApplicationDescription _applicationDescriptionExeDll;

        /// <summary>
        ///     Private variable of the IFullApplicationDescription interface - Msi and ps1 file
        /// </summary>
        private readonly IFullApplicationDescription _applicationDescriptionMsiPs1;

        /// <summary>
        ///     Private variable of the IFullApplicationDescription interface - Package
        /// </summary>
        private readonly IFullApplicationDescription _applicationDescriptionFromPackage;

        /// <summary>
        ///     Initializes a new instance of the <see cref="ApplicationDescriptorHandler" /> class.
        /// </summary>
        /// <param name="applicationDescriptionAppxXap">The application descriptionAppx xap.</param>
        /// <param name="applicationDescriptionExeDll">The application descriptionExe dll.</param>
        /// <param name="applicationDescriptionMsiPs1">The application descriptionMsi ps1.</param>
        /// <param name="applicationDescriptionFromPackage">The application descriptionFrom package.</param>
        public ApplicationDescriptorHandler(IFullApplicationDescription applicationDescriptionAppxXap,
            IFullApplicationDescription applicationDescriptionExeDll,
            IFullApplicationDescription applicationDescriptionMsiPs1,
            IFullApplicationDescription applicationDescriptionFromPackage)
        {
            _applicationDescriptionAppxXap = applicationDescriptionAppxXap;
            _applicationDescriptionExeDll = applicationDescriptionExeDll;
            _applicationDescriptionMsiPs1 = applicationDescriptionMsiPs1;
            _applicationDescriptionFromPackage = applicationDescriptionFromPackage;
        }

        /// <summary>
        ///     Gets the application description.
        /// </summary>
        /// <param name="input">The input.</param>
        /// <returns>FullApplicationDescription object</returns>
        /// <exception cref="System.ArgumentNullException">input</exception>
        /// <exception cref="System.IO.InvalidDataException">input</exception>
        public FullApplicationDescription GetApplicationDescription(InputForFullDescription input)
        {
            // A null input is rejected before any engine is chosen.
            if (input == null)
            {
                throw new ArgumentNullException();
            }

            // A supplied package takes priority, and FilePath is not looked at in that case, even
            // when it is set.
            if (input.Package != null)
            {
                return _applicationDescriptionFromPackage.GetAppFullData(input);
            }

            // Without a package a path is required; null and empty both fail here.
            if (string.IsNullOrEmpty(input.FilePath))
            {
                throw new InvalidDataException("input");
            }

            // Extension checks ignore case: "App.APPX" is handled the same as "App.appx".
            if (input.FilePath.EndsWith(".appx", StringComparison.OrdinalIgnoreCase) || input.FilePath.EndsWith(".xap", StringComparison.OrdinalIgnoreCase))
            {
                return _applicationDescriptionAppxXap.GetAppFullData(input);
            }

            if (input.FilePath.EndsWith(".exe", StringComparison.OrdinalIgnoreCase) || input.FilePath.EndsWith(".dll", StringComparison.OrdinalIgnoreCase))
            {
                return _applicationDescriptionExeDll.GetAppFullData(input);
            }

            if (input.FilePath.EndsWith(".msi", StringComparison.OrdinalIgnoreCase) || input.FilePath.EndsWith(".ps1", StringComparison.OrdinalIgnoreCase))
            {
                return _applicationDescriptionMsiPs1.GetAppFullData(input);
            }

            // An unrecognised extension is rejected rather than sent to a default engine.
            throw new InvalidDataException("input");
        }
    }
}

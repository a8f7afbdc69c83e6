/*
 * Reports the environment type. Builds that define LOCAL_DEVELOPMENT set it to LocalDevelopment.
 * In other builds the compiler drops the SetupLocalDevelopment call, so Type keeps the enum's
 * default value.
 */
using System;
using System.Diagnostics;
using Dratavo.CloudLink.Common;

namespace Dratavo.CloudLink.Administration
{
    public sealed class AdministrationEnvironment : IAdministrationEnvironment
    {
        private static EnvironmentType _environmentType;
        
        static AdministrationEnvironment()
        {
            SetupLocalDevelopment();
        }

        public EnvironmentType Type
        {
            get { return _environmentType; }
        }

        [Conditional("LOCAL_DEVELOPMENT")]
        private static void SetupLocalDevelopment()
        {
            _environmentType = EnvironmentType.LocalDevelopment;
            return;
        }
    }
}

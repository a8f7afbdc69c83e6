using Dratavo.Identity.Resources.Enums;

namespace Dratavo.Identity.Resources.Model
{
    /// <summary>
    /// An endpoint of the application that DRATAVO Identity calls for dynamic client registration.
    /// </summary>
    public class ApplicationDynamicRegistrationEndPoints
    {
        public ApplicationDynamicRegistrationEndPoints(string endPoint, ApplicationDynamicRegistrationTypeLkUp registrationType)
        {
            EndPoint = endPoint;
            RegistrationType = registrationType;
        }

        public string EndPoint { get; private set; }

        public ApplicationDynamicRegistrationTypeLkUp RegistrationType { get; private set; }
    }
}

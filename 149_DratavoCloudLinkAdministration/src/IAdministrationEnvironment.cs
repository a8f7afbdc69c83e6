using Dratavo.CloudLink.Common;

namespace Dratavo.CloudLink.Administration
{
    public interface IAdministrationEnvironment
    {
        EnvironmentType Type { get; }
    }
}

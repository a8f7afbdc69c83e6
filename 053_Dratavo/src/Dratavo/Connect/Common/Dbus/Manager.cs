using Tmds.DBus.Protocol;

namespace Dratavo.Connect.Common.Dbus
{
    /// <summary>
    /// Proxy for the systemd manager object (org.freedesktop.systemd1.Manager), built like Service and Unit.
    /// </summary>
    internal sealed class Manager : DBusObject
    {
        public const string DBusInterfaceName = "org.freedesktop.systemd1.Manager";
        public Manager(DBusConnection connection, string destination, ObjectPath path) : base(connection, destination, path)
        {}
    }
}

/*
 * Extension methods that build Manager, Service and Unit objects for an object path, each reusing
 * the connection and name held by the given DBusService.
 */
using Tmds.DBus.Protocol;

namespace Dratavo.Connect.Common.Dbus;

internal static class ObjectFactory
{
    public static Manager CreateManager(this DBusService service, ObjectPath path)
    {
        // Each call constructs a new object and caches nothing, so repeated calls with one path
        // give separate instances.
        return new Manager(service.Connection, service.Name, path);
    }

    public static Service CreateService(this DBusService service, ObjectPath path)
    {
        return new Service(service.Connection, service.Name, path);
    }

    public static Unit CreateUnit(this DBusService service, ObjectPath path)
    {
        return new Unit(service.Connection, service.Name, path);
    }
}

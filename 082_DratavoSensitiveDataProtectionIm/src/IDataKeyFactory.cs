/*
 * Produces a new DataKey; the engine calls it only when no usable key is cached or stored.
 */
namespace Dratavo.SensitiveDataProtection.Implementation;

using global::Dratavo.SensitiveDataProtection.Model;

internal interface IDataKeyFactory
{
    DataKey Create();
}

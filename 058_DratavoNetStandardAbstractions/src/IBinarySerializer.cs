/*
 * Object-to-bytes contract whose Deserialize takes the target Type explicitly.
 */
namespace Dratavo.NetStandard.Abstractions
{
    using System;

    public interface IBinarySerializer
    {
        byte[] Serialize(object obj);
        object Deserialize(Type type, byte[] data);
    }
}

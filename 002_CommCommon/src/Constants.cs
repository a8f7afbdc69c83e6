/*
 * Holds the magic number and version that prefix each print-server message.
 */
namespace CommCommon;

public static class Constants
{
    public const ushort PrintServerResponseMagic = 8073;
    public const byte PrintServerResponseVersion1 = 1;
}

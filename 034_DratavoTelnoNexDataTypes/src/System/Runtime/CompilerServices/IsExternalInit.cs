/*
 * Lets init-only setters compile on target frameworks lacking this type; hidden from editors.
 */
using System.ComponentModel;

namespace System.Runtime.CompilerServices
{
#pragma warning disable S3218
    [EditorBrowsable(EditorBrowsableState.Never)]
    internal class IsExternalInit
#pragma warning restore S3218
    {
    }
}

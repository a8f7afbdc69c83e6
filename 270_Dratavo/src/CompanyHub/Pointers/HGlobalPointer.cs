/*
 * Owns a block of unmanaged memory, either allocated with Marshal.AllocHGlobal or an adopted
 * pointer, and releases it with Marshal.FreeHGlobal when the base class disposes or finalizes it.
 */
using System;
using System.Runtime.InteropServices;

namespace Dratavo.CompanyHub.Pointers
{
    /// <summary>
    /// Represents a pointer to an HGlobal memory location.
    /// </summary>
    public sealed class HGlobalPointer : UnmanagedPointerBase
    {
        public HGlobalPointer(IntPtr value)
            : base(value)
        {
        }

        public HGlobalPointer(int byteCount)
            : base(Marshal.AllocHGlobal(byteCount))
        {
        }

        private HGlobalPointer()
            : base(IntPtr.Zero)
        {
        }

        /// <summary>
        /// A shared empty instance. Disposing it frees nothing, because its Value is zero.
        /// </summary>
        public static readonly HGlobalPointer Zero = new HGlobalPointer();

        public static implicit operator HGlobalPointer(IntPtr value)
        {
            return new HGlobalPointer(value);
        }

        protected override void Free(IntPtr value)
        {
            Marshal.FreeHGlobal(value);
        }
    }
}

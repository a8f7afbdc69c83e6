/*
 * Base for disposable wrappers around an unmanaged pointer. Subclasses supply Free, and Dispose or
 * the finalizer call it at most once, because the pointer is reset to zero afterwards.
 */
using System;

namespace Dratavo.CompanyHub.Pointers
{
    public abstract class UnmanagedPointerBase : IDisposable
    {
        protected abstract void Free(IntPtr value);

        protected UnmanagedPointerBase(IntPtr value)
        {
            Value = value;
        }

        ~UnmanagedPointerBase()
        {
            DisposeInternal();
        }

        public IntPtr Value { get; private set; }

        public static explicit operator IntPtr(UnmanagedPointerBase pointer)
        {
            return pointer.Value;
        }

        public void Dispose()
        {
            DisposeInternal();
            GC.SuppressFinalize(this);
        }

        private void DisposeInternal()
        {
            // Zero marks both a pointer that was never allocated and one that was already freed.
            if (Value == IntPtr.Zero)
            {
                return;
            }

            Free(Value);
            Value = IntPtr.Zero;
        }
    }
}

using System;
using System.Runtime.InteropServices;

namespace Dfx.Sdk
{
    internal static class Error
    {
        /// <summary>
        /// A non-zero handle signals failure. It is destroyed here and surfaces as a plain
        /// Exception.
        /// </summary>
        internal static void CheckAndThrow(IntPtr error)
        {
            if (error != IntPtr.Zero)
            {
                var ptr = NativeMethods.dfx_error_message(error);
                NativeMethods.dfx_error_destroy(error);

                throw new Exception(Marshal.PtrToStringAnsi(ptr));
            }

        }
    }
}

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
                // The message lives in the error object, so it is copied before the object is
                // destroyed.
                var message = Marshal.PtrToStringAnsi(NativeMethods.dfx_error_message(error));
                NativeMethods.dfx_error_destroy(error);

                throw new Exception(message);
            }

        }
    }
}

using System.Runtime.InteropServices;

namespace Dfx.Sdk {
    /// <summary>
    /// Provides metadata information about the Dfx SDK such as version.
    /// </summary>
    public static class About {
        /// <summary>
        /// Reads the native version string on every access and copies it as ANSI text.
        /// </summary>
        public static string Version {
            get {
                return Marshal.PtrToStringAnsi(NativeMethods.dfx_sdk_get_version());
            }
        }
    }
}

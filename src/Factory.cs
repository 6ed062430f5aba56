/*
 * Owns a native factory that reports SDK identity, holds a mode and properties, loads a study from
 * bytes and creates Collector objects. Each member passes the native handle, checks the returned
 * error pointer with Error.CheckAndThrow and turns native strings into managed ones. Disposal or
 * finalization destroys the factory once.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Dfx.Sdk
{
    public class Factory : IDisposable
    {
        private IntPtr _ptr;
        private IntPtr _error;

        public Factory()
        {
            // The native create takes no error argument, so no error is checked during
            // construction.
            _ptr = NativeMethods.dfx_factory_create();
        }

        public string Version
        {
            get
            {
                var ptr = NativeMethods.dfx_factory_get_version(_ptr, out _error);
                Error.CheckAndThrow(_error);
                // PtrToStringAnsi copies the characters into a new managed string, so the returned
                // value no longer depends on the native buffer.
                return Marshal.PtrToStringAnsi(ptr);
            }
        }

        public string SdkId
        {
            get
            {
                var ptr = NativeMethods.dfx_factory_get_sdk_id(_ptr, out _error);

                Error.CheckAndThrow(_error);
                return Marshal.PtrToStringAnsi(ptr);

            }
        }

        public string Mode
        {
            get
            {
                var ptr = NativeMethods.dfx_factory_get_mode(_ptr, out _error);

                Error.CheckAndThrow(_error);

                return Marshal.PtrToStringAnsi(ptr);
            }
            set
            {
                var result = NativeMethods.dfx_factory_set_mode(_ptr, value, out _error);

                Error.CheckAndThrow(_error);

                // A false result becomes ArgumentOutOfRangeException; unlike the Collector
                // setters, no inner exception with LastErrorMessage is attached.
                if (!result)
                {
                    throw new ArgumentOutOfRangeException($"Could not set Mode to {value}");
                }
            }
        }

        public string LastErrorMessage
        {
            get
            {
                return Callbacks.GetStringFromCallback(NativeMethods.dfx_factory_get_last_error_message, _ptr, out _error);
            }
        }

        public void SetProperty(string key, string value)
        {
            // The native result is not read, so only a native error makes this throw.
            NativeMethods.dfx_factory_set_property(_ptr, key, value, out _error);
            Error.CheckAndThrow(_error);
        }

        public string GetProperty(string key)
        {
            return Callbacks.GetStringFromCallback(NativeMethods.dfx_factory_get_property, key, _ptr, out _error);
        }

        public void RemoveProperty(string key)
        {
            NativeMethods.dfx_factory_remove_property(_ptr, key, out _error);
            Error.CheckAndThrow(_error);
        }

        public List<string> ValidProperties
        {
            get
            {
                return Callbacks.GetStringListFromCallback(NativeMethods.dfx_factory_get_valid_properties, _ptr, out _error);
            }
        }

        public bool InitializeStudy(Byte[] studyBytes)
        {

            // Passes the array length as uint along with the bytes; the bool result is returned as
            // is after the error check.
            var result = NativeMethods.dfx_factory_initialize_study(_ptr, (uint)studyBytes.Length, studyBytes, out _error);

            Error.CheckAndThrow(_error);

            return result;

        }

        public Collector CreateCollector()
        {
            // dfx_collector_create takes no error argument, and the pointer is wrapped as
            // returned; the Collector owns it from here and destroys it on Dispose.
            var ptr = NativeMethods.dfx_collector_create(_ptr);

            return new Collector(ptr);
        }

        #region Dispose
        private bool disposed = false;

        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (_ptr != IntPtr.Zero)
                {
                    NativeMethods.dfx_factory_destroy(_ptr);
                }

                disposed = true;
            }
        }

        ~Factory()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}

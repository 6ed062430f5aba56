/*
 * Wraps a native measurement-result handle and exposes its validity, property keys and values,
 * data keys, error code and per-key MeasurementData through the native library. Each getter makes
 * a fresh native call with the stored handle and an error out-pointer. GetData wraps each returned
 * handle in a new MeasurementData whose own Dispose calls dfx_measurement_data_destroy on it, so
 * those objects need disposing as well as this one, whose handle Dispose or the finalizer destroys
 * at most once.
 */
using System;
using System.Collections.Generic;

namespace Dfx.Sdk
{
    public class MeasurementResult : IDisposable
    {

        #region Fields
        private readonly IntPtr _ptr;
        /// <summary>
        /// Receives the native error pointer of the most recent call; each getter overwrites it
        /// before it is checked.
        /// </summary>
        private IntPtr _error;
        #endregion

        #region Constructors

        internal MeasurementResult(IntPtr measurementResult)
        {
            _ptr = measurementResult;
        }
        #endregion

        #region Properties
        public bool IsValid { get => IsValidFct(); }

        public List<String> PropertyKeys { get => GetMeasurementPropertyKeysFct(); }

        public string GetProperty(string key) { return GetPropertyFct(key); }

        public List<String> DataKeys { get => GetMeasurementDataKeysFct(); }

        /// <summary>
        /// The error is checked before the handle, so a native failure throws instead of returning
        /// null; a zero handle with no error yields null. Each call, even for the same key, builds
        /// a new wrapper that owns the handle it was given.
        /// </summary>
        public MeasurementData GetData(string key)
        {
            IntPtr ptr = NativeMethods.dfx_measurement_result_get_measurement_data(
                _ptr,
                key,
                out _error);
            Error.CheckAndThrow(_error);
            if (ptr != IntPtr.Zero)
            {
                return new MeasurementData(ptr);
            }
            return null;
        }

        public string ErrorCode { get => GetErrorCodeFct(); }
        #endregion

        #region Methods

        private bool IsValidFct()
        {
            var returnVal = NativeMethods.dfx_measurement_result_is_valid(
                _ptr,
                out _error);
            Error.CheckAndThrow(_error);
            return returnVal;
        }

        private List<String> GetMeasurementPropertyKeysFct()
        {
            return Callbacks.GetStringListFromCallback(NativeMethods.dfx_measurement_result_get_measurement_property_keys, _ptr, out _error);
        }

        private String GetPropertyFct(string key)
        {
            return Callbacks.GetStringFromCallback(NativeMethods.dfx_measurement_result_get_measurement_property, key, _ptr, out _error);
        }

        private List<String> GetMeasurementDataKeysFct()
        {
            return Callbacks.GetStringListFromCallback(NativeMethods.dfx_measurement_result_get_measurement_data_keys, _ptr, out _error);
        }

        private String GetErrorCodeFct()
        {
            return Callbacks.GetStringFromCallback(NativeMethods.dfx_measurement_result_get_error_code, _ptr, out _error);
        }
        #endregion

        #region IDisposable Support

        /// <summary>
        /// Set after the first destroy, so a later Dispose call or the finalizer does not destroy
        /// the handle a second time.
        /// </summary>
        private bool disposed = false; // To detect redundant calls

        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (_ptr != IntPtr.Zero)
                {
                    // Call our native destroy function
                    NativeMethods.dfx_measurement_result_destroy(_ptr);
                }
                disposed = true;
            }
        }

        // This code added to correctly implement the disposable pattern.
        ~MeasurementResult()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(false);
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            GC.SuppressFinalize(this);
        }


        #endregion

    }
}

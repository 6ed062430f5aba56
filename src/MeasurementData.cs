/*
 * Wraps a native measurement-data handle and reads its validity, property keys, single properties
 * and a vector of doubles from the native library. Every getter makes a fresh native call with the
 * stored handle and an error out-pointer, so repeated reads return new lists or arrays rather than
 * cached ones. Dispose or the finalizer destroys the native handle, and a flag keeps that destroy
 * from running more than once.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Dfx.Sdk {

    public class MeasurementData : IDisposable {

        #region Fields
        private readonly IntPtr _ptr;
        /// <summary>
        /// Receives the native error pointer of the most recent call; each getter overwrites it
        /// before it is checked.
        /// </summary>
        private IntPtr _error;
        #endregion

        #region Constructors

        internal MeasurementData(IntPtr measurementData)
        {
            _ptr = measurementData;
        }
        #endregion

        #region Properties
        public bool IsValid { get => IsValidFct(); }

        public List<String> PropertyKeys { get => GetDataPropertyKeysFct(); }

        public string GetProperty(string key) { return GetPropertyFct(key); }

        /// <summary>
        /// Native callback for dfx_measurement_data_get_data: client_data is the GCHandle made in
        /// GetDataFct, turned back into its List&lt;double&gt;. The data_length doubles at data are
        /// copied into a new array and appended, so several callbacks add up; with data_length 3,
        /// three doubles are copied and the list grows by three.
        /// </summary>
        private void VectorDoubleCallbackHandler(IntPtr client_data, UInt32 data_length, IntPtr data)
        {
            List<double> vector = ((GCHandle)client_data).Target as List<double>;
            double[] array = new double[data_length];
            Marshal.Copy(data, array, 0, array.Length);
            vector.AddRange(array);
        }

        public double[] Data { get => GetDataFct(); }
        #endregion

        #region Methods

        private bool IsValidFct()
        {
            var returnVal = NativeMethods.dfx_measurement_data_is_valid(
                _ptr,
                out _error);
            Error.CheckAndThrow(_error);
            return returnVal;
        }

        private List<String> GetDataPropertyKeysFct()
        {
            return Callbacks.GetStringListFromCallback(NativeMethods.dfx_measurement_data_get_data_property_keys, _ptr, out _error);
        }

        private String GetPropertyFct(string key)
        {
            return Callbacks.GetStringFromCallback(NativeMethods.dfx_measurement_data_get_data_property, key, _ptr, out _error);
        }

        private double[] GetDataFct()
        {
            List<double> values = new List<double>();
            // Wrapping the list in a GCHandle lets it travel to native code as an IntPtr and come
            // back in the callback.
            GCHandle handle = GCHandle.Alloc(values);
            NativeMethods.dfx_measurement_data_get_data(
                _ptr,
                VectorDoubleCallbackHandler,
                GCHandle.ToIntPtr(handle),
                out _error);
            // Freed before the error check, so a thrown error does not leave the handle allocated;
            // this relies on the callback being made only while the native call runs.
            handle.Free();
            Error.CheckAndThrow(_error);
            return values.ToArray();
        }
        #endregion

        #region IDisposable Support

        private bool disposed = false; // To detect redundant calls

        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (_ptr != IntPtr.Zero)
                {
                    // Call our native destroy function
                    NativeMethods.dfx_measurement_data_destroy(_ptr);
                }
                disposed = true;
            }
        }

        // This code added to correctly implement the disposable pattern.
        ~MeasurementData()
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

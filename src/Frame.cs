/*
 * Wraps a native frame created by Collector.CreateFrame. Callers attach faces, markers and device
 * attributes, and read back markers, face identifiers, region data and quality figures. List
 * results come through the Callbacks helpers. Polygon and histogram results come through the point
 * and matrix handlers with a GCHandle to a local list, and errors come through
 * Error.CheckAndThrow. The quality-metric and rating calls take no error pointer and instead
 * signal failure by a false result or by message text, which are turned into exceptions here.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Collections.Generic;

namespace Dfx.Sdk
{
    public class Frame : IDisposable
    {
        /// <summary>
        /// Internal so Collector can pass it to its constraint, region and channel calls.
        /// </summary>
        internal IntPtr _ptr;
        private IntPtr _error;

        internal Frame(IntPtr frame)
        {
            _ptr = frame;
        }

        public bool AddFace(Face face)
        {
            // Only the face's native pointer is passed; the Face object and its PosePoints
            // dictionary stay with the caller.
            var result = NativeMethods.dfx_frame_add_face(_ptr, face._ptr, out _error);

            Error.CheckAndThrow(_error);

            return result;
        }

        public bool AddMarker(string label)
        {
            var result = NativeMethods.dfx_frame_add_marker(_ptr, label, out _error);
            Error.CheckAndThrow(_error);
            return result;
        }

        public List<string> Markers
        {
            get
            {
                return Callbacks.GetStringListFromCallback(NativeMethods.dfx_frame_get_markers, _ptr, out _error);
            }
        }

        public List<String> DesiredFaceAttributes
        {
            get
            {
                return Callbacks.GetStringListFromCallback(NativeMethods.dfx_frame_get_desired_face_attributes, _ptr, out _error);
            }
        }

        public List<String> DesiredDeviceAttributes
        {
            get
            {
                return Callbacks.GetStringListFromCallback(NativeMethods.dfx_frame_get_desired_device_attributes, _ptr, out _error);
            }
        }

        public double GetDeviceAttribute(string key)
        {
            double attribute = NativeMethods.dfx_frame_get_device_attribute(_ptr, key, out _error);
            Error.CheckAndThrow(_error);
            return attribute;
        }

        public void SetDeviceAttribute(string key, double value)
        {
            NativeMethods.dfx_frame_set_device_attribute(_ptr, key, value, out _error);
            Error.CheckAndThrow(_error);
        }

        public List<string> FaceIdentifiers
        {
            get
            {
                return Callbacks.GetStringListFromCallback(NativeMethods.dfx_frame_get_face_identifiers, _ptr, out _error);
            }
        }

        [Obsolete("This method is deprecated and will be removed in future versions.")]
        public List<string> GetRegionNames(string faceId)
        {
            return Callbacks.GetStringListFromCallback(NativeMethods.dfx_frame_get_region_names, faceId, _ptr, out _error);

        }

        [Obsolete("This method is deprecated and will be removed in future versions.")]
        public List<Point> GetRegionPolygon(string faceId, string regionName)
        {
            // PointCallbackHandler appends one Point per vertex, in the order the native code
            // reports them.
            var polygon = new List<Point>();
            GCHandle handle = GCHandle.Alloc(polygon);

            NativeMethods.dfx_frame_get_region_polygon(_ptr,
                                  faceId,
                                  regionName,
                                  Callbacks.PointCallbackHandler,
                                  GCHandle.ToIntPtr(handle),
                                  out _error);

            handle.Free();

            Error.CheckAndThrow(_error);

            return polygon;
        }

        [Obsolete("This method is deprecated and will be removed in future versions.")]
        public int GetRegionIntProperty(string faceId, string regionName, string property)
        {
            int value = NativeMethods.dfx_frame_get_region_int_property(_ptr, faceId, regionName, property, out _error);

            Error.CheckAndThrow(_error);

            return value;
        }

        [Obsolete("This method is deprecated and will be removed in future versions.")]
        public Histogram GetRegionHistogram(string faceId, string regionName)
        {
            var histogram = new List<Histogram>();

            GCHandle handle = GCHandle.Alloc(histogram);

            NativeMethods.dfx_frame_get_region_histogram(_ptr,
                                    faceId,
                                    regionName,
                                    Callbacks.MatrixCallbackHandler,
                                    GCHandle.ToIntPtr(handle),
                                    out _error);

            handle.Free();

            Error.CheckAndThrow(_error);

            // Returns the first histogram reported; when none is reported, indexing throws
            // ArgumentOutOfRangeException after the error check.
            return histogram[0];
        }

        [Obsolete("This method is deprecated and will be removed in future versions.")]
        public List<float> GetQualityMetrics(float iso = Single.NaN, int maxQualityMetrics = 100)
        {
            // A positive size is required because it sizes the managed buffer that native code
            // fills.
            if (maxQualityMetrics <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(maxQualityMetrics), "Should be greater than 0");
            }

            var internalList = new float[maxQualityMetrics];
            int numQualityMetrics;

            // Single.NaN is passed as the fourth argument whatever iso is, and numQualityMetrics
            // is used as the count of valid entries in internalList.
            bool result = NativeMethods.dfx_frame_get_quality_metrics(_ptr, iso, Single.NaN, maxQualityMetrics, internalList, out numQualityMetrics);

            if (result)
            {
                var qualityMetricsList = new List<float>(internalList);
                // Trims the tail past the reported count: with maxQualityMetrics 100 and
                // numQualityMetrics 12, RemoveRange(12, 88) leaves 12 values. A count above the
                // maximum would make RemoveRange throw ArgumentOutOfRangeException.
                qualityMetricsList.RemoveRange(numQualityMetrics, maxQualityMetrics - numQualityMetrics);

                return qualityMetricsList;
            }

            // This native call gives no error pointer, so a false result becomes a generic
            // Exception.
            throw new Exception("Could not compute Quality Metrics");

        }

        public List<float> GetOpticalQualityMetrics(int maxQualityMetrics = 100)
        {
            if (maxQualityMetrics <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(maxQualityMetrics), "Should be greater than 0");
            }

            var internalList = new float[maxQualityMetrics];
            int numQualityMetrics;

            // Same buffer and trimming scheme as GetQualityMetrics, without the iso and NaN
            // arguments.
            bool result = NativeMethods.dfx_frame_get_optical_quality_metrics(_ptr, maxQualityMetrics, internalList, out numQualityMetrics);

            if (result)
            {
                var qualityMetricsList = new List<float>(internalList);
                qualityMetricsList.RemoveRange(numQualityMetrics, maxQualityMetrics - numQualityMetrics);

                return qualityMetricsList;
            }

            throw new Exception("Could not compute Optical Quality Metrics");

        }

        [Obsolete("This method is deprecated and will be removed in future versions.")]
        public (double, string) GetStarRating()
        {
            // Capacity 100 matches the length passed to native code as the message buffer size.
            var messageBuilder = new StringBuilder(100);
            int value;

            NativeMethods.dfx_frame_get_star_rating(_ptr, 100, messageBuilder, out value);

            string message = messageBuilder.ToString();

            // Failure is detected by the text not calculated in the message, not by a return code;
            // the int value is widened to double in the returned tuple.
            if (message.Contains("not calculated"))
            {
                throw new Exception(message);
            }

            return (value, messageBuilder.ToString());
        }

        public (double, string) GetOpticalRating()
        {
            var messageBuilder = new StringBuilder(100);
            int value;

            NativeMethods.dfx_frame_get_optical_quality_rating(_ptr, 100, messageBuilder, out value);

            string message = messageBuilder.ToString();

            // Same text check as GetStarRating, applied to the optical rating message.
            if (message.Contains("not calculated"))
            {
                throw new Exception(message);
            }

            return (value, messageBuilder.ToString());
        }



        #region Dispose
        private bool disposed = false;

        /// <summary>
        /// As in Collector, _ptr stays set after destruction, and the disposed flag prevents a
        /// second dfx_frame_destroy.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (_ptr != IntPtr.Zero)
                {
                    NativeMethods.dfx_frame_destroy(_ptr);
                }

                disposed = true;
            }
        }

        ~Frame()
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

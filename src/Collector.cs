/*
 * Wraps one native collector handle and turns each member into a native call followed by
 * Error.CheckAndThrow, which converts a non-zero error pointer into an Exception. Frames come from
 * CreateFrame, and their native pointers are passed back into CheckConstraints, DefineRegions and
 * ExtractChannels, which return the collector's State. Chunk output is read through ChunkReady,
 * NumberFramesNeeded and ChunkData. String, list and dictionary results go through the Callbacks
 * helpers. Setters that get a false result throw with the collector's last error message attached,
 * and disposal destroys the native collector once.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Dfx.Sdk
{
    public class Collector : IDisposable
    {
        internal IntPtr _ptr;
        /// <summary>
        /// Shared out parameter for every native call here; each call overwrites it, and it is
        /// checked right after.
        /// </summary>
        private IntPtr _error;

        internal Collector(IntPtr collector)
        {
            _ptr = collector;
        }

        #region Collector methods
        public Frame CreateFrame(VideoFrame videoFrame)
        {
            // AddrOfPinnedObject requires videoFrame._handle to be a pinned handle and throws
            // InvalidOperationException otherwise; the native frame receives the raw address of
            // that pinned object.
            var ptr = NativeMethods.dfx_frame_create(_ptr,
                                                    videoFrame._handle.AddrOfPinnedObject(),
                                                    out _error);

            Error.CheckAndThrow(_error);
            // The returned Frame owns the new native frame pointer and destroys it when disposed
            // or finalized.
            return new Frame(ptr);

        }

        public enum State
        {
            /// Collector is waiting for a start_collection call.
            WAITING = 0,
            /// Collector is in collecting state.
            COLLECTING = 1,
            /// Chunk No. chunk_number is ready.
            /// Next chunk will not be ready before more than 'number_frames_needed' new frames are added.
            CHUNKREADY = 2,
            /// Collection is complete.
            COMPLETED = 3,
            /// An error occurred.
            ERROR = 4
        }

        public State StartCollection()
        {
            State state = NativeMethods.dfx_collector_start_collection(_ptr,
                                                    out _error);

            Error.CheckAndThrow(_error);

            return state;
        }

        public State CurrentState
        {
            get
            {
                State state = NativeMethods.dfx_collector_get_state(_ptr,
                                                       out _error);

                Error.CheckAndThrow(_error);

                return state;
            }
        }

        [Obsolete("PrepareMeasurement is deprecated, it is not needed.")]
        public bool PrepareMeasurement(Byte[] measurementResponse)
        {
            // The byte count is the array length cast to uint; a null array throws
            // NullReferenceException before the native call.
            var result = NativeMethods.dfx_collector_prepare_measurement(_ptr, (uint)measurementResponse.Length, measurementResponse, out _error);

            Error.CheckAndThrow(_error);

            return result;
        }

        public string Mode
        {
            get
            {
                return Callbacks.GetStringFromCallback(NativeMethods.dfx_collector_get_mode, _ptr, out _error);
            }
        }

        public float TargetFps
        {

            // Write-only. The native setter reports rejection as a false result rather than an
            // error, so the last error message is fetched at that point and attached as the inner
            // exception.
            set
            {
                var result = NativeMethods.dfx_collector_set_target_fps(_ptr, value, out _error);

                Error.CheckAndThrow(_error);

                if (!result)
                {
                    // LastErrorMessage is read right after the failed set, before any other native
                    // call on this collector; reading it also overwrites _error.
                    throw new ArgumentOutOfRangeException($"Could not set {nameof(TargetFps)} to {value}", new ArgumentException(LastErrorMessage));
                }
            }
        }

        public float ChunkDuration
        {
            get
            {
                // The error check runs before the value is returned, so a failed read throws
                // instead of yielding a number.
                float duration = NativeMethods.dfx_collector_get_chunk_duration_seconds(_ptr, out _error);
                Error.CheckAndThrow(_error);
                return duration;
            }

            set
            {
                var result = NativeMethods.dfx_collector_set_chunk_duration_seconds(_ptr, value, out _error);

                Error.CheckAndThrow(_error);

                if (!result)
                {
                    throw new ArgumentOutOfRangeException($"Could not set {nameof(ChunkDuration)} to {value}", new ArgumentException(LastErrorMessage));
                }
            }
        }

        public ulong NumberChunks
        {
            get
            {
                ulong nbChunks = NativeMethods.dfx_collector_get_number_chunks(_ptr, out _error);
                Error.CheckAndThrow(_error);
                return nbChunks;
            }

            set
            {
                var result = NativeMethods.dfx_collector_set_number_chunks(_ptr, value, out _error);

                Error.CheckAndThrow(_error);

                if (!result)
                {
                    throw new ArgumentOutOfRangeException($"Could not set NumberChunks to {value}", new ArgumentException(LastErrorMessage));
                }
            }
        }

        public bool EnableConstraint(string constraintID)
        {
            var result = NativeMethods.dfx_collector_enable_constraint(_ptr, constraintID, out _error);

            Error.CheckAndThrow(_error);

            return result;
        }

        public bool DisableConstraint(string constraintID)
        {
            var result = NativeMethods.dfx_collector_disable_constraint(_ptr, constraintID, out _error);

            Error.CheckAndThrow(_error);

            return result;
        }
        public List<string> GetEnabledConstraints()
        {
            return Callbacks.GetStringListFromCallback(NativeMethods.dfx_collector_get_enabled_constraints, _ptr, out _error);

        }

        public List<string> GetAvailableConstraints()
        {
            return Callbacks.GetStringListFromCallback(NativeMethods.dfx_collector_get_available_constraints, _ptr, out _error);
        }

        /// <summary>
        /// detailedResults is created before the native call and filled through
        /// ConstraintsCallbackHandler, one entry per reported constraint name; the return value is
        /// the overall result from the native call.
        /// </summary>
        public ConstraintResult CheckConstraints(Frame frame, out Dictionary<string, ConstraintResult> detailedResults)
        {
            detailedResults = new Dictionary<string, ConstraintResult>();
            GCHandle handle = GCHandle.Alloc(detailedResults);

            ConstraintResult result = NativeMethods.dfx_collector_check_constraints(_ptr,
                                                         frame._ptr,
                                                         Callbacks.ConstraintsCallbackHandler,
                                                         GCHandle.ToIntPtr(handle),
                                                         out _error);

            // Released before the error check so an exception does not leave the handle allocated.
            handle.Free();

            Error.CheckAndThrow(_error);

            return result;
        }

        public string GetConstraintsErrorMessage(string violationID)
        {
            // Uses the keyed string getter, so violationID is passed to native code and the first
            // string reported is returned.
            return Callbacks.GetStringFromCallback(NativeMethods.dfx_collector_get_constraint_error_message, violationID, _ptr, out _error);
        }

        public bool SetConstraintsConfig(string key, string property)
        {
            var result = NativeMethods.dfx_collector_set_constraints_config(_ptr, key, property, out _error);
            Error.CheckAndThrow(_error);
            return result;
        }

        public string GetConstraintsConfig(string key)
        {
            return Callbacks.GetStringFromCallback(NativeMethods.dfx_collector_get_constraints_config, key, _ptr, out _error);
        }

        public List<string> GetRequiredPosePointIds()
        {
            return Callbacks.GetStringListFromCallback(NativeMethods.dfx_collector_get_required_pose_point_ids, _ptr, out _error);
        }

        public State DefineRegions(Frame frame)
        {
            // DefineRegions and ExtractChannels both take the frame's native pointer and return
            // the State reported by the native call for that frame.
            State state = NativeMethods.dfx_collector_define_regions(_ptr, frame._ptr, out _error);

            Error.CheckAndThrow(_error);

            return state;
        }

        public State ExtractChannels(Frame frame)
        {
            State state = NativeMethods.dfx_collector_extract_channels(_ptr, frame._ptr, out _error);

            Error.CheckAndThrow(_error);

            return state;
        }

        public bool ChunkReady
        {
            get
            {
                bool ready = NativeMethods.dfx_collector_is_chunk_ready(_ptr, out _error);
                Error.CheckAndThrow(_error);

                return ready;
            }
        }

        public int NumberFramesNeeded
        {
            get
            {
                int numberFrames = NativeMethods.dfx_collector_number_frames_needed(_ptr, out _error);
                Error.CheckAndThrow(_error);

                return numberFrames;
            }
        }

        public ChunkData ChunkData
        {
            get
            {
                // Each read asks native code for chunk data. A zero pointer yields null; any other
                // pointer is wrapped in a new ChunkData that the caller owns and that destroys it
                // on Dispose or finalization.
                var ptr = NativeMethods.dfx_collector_get_chunk_data(_ptr, out _error);
                Error.CheckAndThrow(_error);

                if (ptr == IntPtr.Zero)
                {
                    return null;
                }
                return new ChunkData(ptr);
            }
        }

        [Obsolete("DecodeMeasurementResult is deprecated, please use the 'json' protocol with Websocket and parse the JSON results.")]
        public MeasurementResult DecodeMeasurementResult(Byte[] measurementResultBuffer)
        {
            // The buffer length is passed as uint, and the returned native pointer is wrapped in a
            // new MeasurementResult.
            var ptr = NativeMethods.dfx_collector_decode_measurement_result(_ptr, (uint)measurementResultBuffer.Length, measurementResultBuffer, out _error);

            Error.CheckAndThrow(_error);

            return new MeasurementResult(ptr);
        }

        public bool SetCloudResultsFeedback(string jsonCloudResults)
        {
            var result = NativeMethods.dfx_collector_set_cloud_results_feedback(_ptr, jsonCloudResults, out _error);
            Error.CheckAndThrow(_error);

            return result;
        }

        public bool SetProperty(string key, string property)
        {
            var result = NativeMethods.dfx_collector_set_property(_ptr, key, property, out _error);

            Error.CheckAndThrow(_error);

            return result;
        }

        public string GetProperty(string key)
        {
            return Callbacks.GetStringFromCallback(NativeMethods.dfx_collector_get_property, key, _ptr, out _error);
        }

        public void RemoveProperty(string key)
        {
            NativeMethods.dfx_collector_remove_property(_ptr, key, out _error);
            Error.CheckAndThrow(_error);
        }

        public Dictionary<string, string> GetProperties()
        {
            return Callbacks.GetStringDictionaryFromCallback(NativeMethods.dfx_collector_get_properties, _ptr, out _error);
        }

        public string LastErrorMessage
        {
            get
            {
                return Callbacks.GetStringFromCallback(NativeMethods.dfx_collector_get_last_error_message, _ptr, out _error);
            }
        }

        /// <summary>
        /// These state-changing calls return nothing, so failure is reported only by the exception
        /// from CheckAndThrow.
        /// </summary>
        public void CancelCollection()
        {
            NativeMethods.dfx_collector_cancel_collection(_ptr, out _error);
            Error.CheckAndThrow(_error);
        }

        [Obsolete("StopCollection is deprecated, please use CancelCollection instead.")]
        public void StopCollection()
        {
            NativeMethods.dfx_collector_stop_collection(_ptr, out _error);
            Error.CheckAndThrow(_error);
        }

        public void ForceComplete()
        {
            NativeMethods.dfx_collector_force_complete(_ptr, out _error);
            Error.CheckAndThrow(_error);
        }

        public void ResetCollection()
        {
            NativeMethods.dfx_collector_reset_collection(_ptr, out _error);
            Error.CheckAndThrow(_error);
        }

        /// <summary>
        /// The attribute is fixed to SEX_ASSIGNED_AT_BIRTH, so basic only selects this overload;
        /// the enum value is cast to FaceValue by its numeric value.
        /// </summary>
        public bool SetFaceInformation(string faceID, UserInformation.Basic basic, UserInformation.SexAssignedAtBirth value)
        {
            var result = NativeMethods.dfx_collector_set_face_attribute_with_enum(_ptr, faceID, FaceAttribute.SEX_ASSIGNED_AT_BIRTH, (FaceValue)value, out _error);
            Error.CheckAndThrow(_error);
            return result;
        }

        public bool SetFaceInformation(string faceID, UserInformation.Basic basic, double value)
        {
            // The Basic member is converted to FaceAttribute by its numeric value, so the two
            // enums' numbers must line up for the same attribute.
            var result = NativeMethods.dfx_collector_set_face_attribute_with_value(_ptr, faceID, (FaceAttribute)basic, value, out _error);
            Error.CheckAndThrow(_error);
            return result;
        }

        public bool SetFaceInformation(string faceID, UserInformation.Medical medical, UserInformation.Diabetes value)
        {
            // Fixed to DIABETES; the Diabetes value goes over as its numeric FaceValue.
            var result = NativeMethods.dfx_collector_set_face_attribute_with_enum(_ptr, faceID, FaceAttribute.DIABETES, (FaceValue)value, out _error);
            Error.CheckAndThrow(_error);
            return result;
        }

        public bool SetFaceInformation(string faceID, UserInformation.Medical medical, bool value)
        {
            var result = NativeMethods.dfx_collector_set_face_attribute_with_value(_ptr, faceID, (FaceAttribute)medical, Convert.ToDouble(value), out _error);
            Error.CheckAndThrow(_error);
            return result;
        }

        #endregion


        #region Dispose
        private bool disposed = false;

        /// <summary>
        /// Unlike ChunkData, _ptr is left set after destruction; the disposed flag alone prevents a
        /// second dfx_collector_destroy from Dispose and the finalizer.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (_ptr != IntPtr.Zero)
                {
                    NativeMethods.dfx_collector_destroy(_ptr);
                }

                disposed = true;
            }
        }

        ~Collector()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            // GC.SuppressFinalize after an explicit Dispose stops the finalizer from repeating
            // cleanup that already ran.
            GC.SuppressFinalize(this);
        }
        #endregion

    }
}

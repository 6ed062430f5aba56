/*
 * Declares the P/Invoke entry points into the native dfx library for the SDK version, factory,
 * collector, frame, face, chunk data, measurement result, measurement data and error objects. Most
 * functions take a native handle first and report failure through a trailing out IntPtr error,
 * which MeasurementData and MeasurementResult pass to Error.CheckAndThrow. Getters that yield
 * lists, strings or vectors take a callback delegate and a client_data pointer and hand their
 * values to that callback. Handles made by one call are passed back as IntPtr to later calls and
 * released by the matching destroy import.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Dfx.Sdk
{
    /// <summary>
    /// Managed wrapper of the native calls
    /// CharSet set to the C default value of Ansi in order to insure good typing of the const char * parameters
    /// </summary>
    internal static class NativeMethods
    {
        /// <summary>
        /// The name has no prefix or extension; DllImport probing adds the platform's usual forms,
        /// such as dfx.dll or libdfx.so.
        /// </summary>
        private const string _dllname = "dfx";

        /// <summary>
        /// Returns a raw pointer rather than string, so the marshaller does not try to free the
        /// native text; the caller reads it, for example with Marshal.PtrToStringAnsi. It takes no
        /// error out-pointer.
        /// </summary>
        [DllImport(_dllname)]
        internal static extern IntPtr dfx_sdk_get_version();

        /// <summary>
        /// Destroy imports take only the handle and no error pointer; each handle should be
        /// destroyed once, which the wrapper classes ensure with their disposed flag.
        /// </summary>
        [DllImport(_dllname)]
        internal static extern bool dfx_chunk_data_destroy(IntPtr chunk_data);

        /// <summary>
        /// The payload is handed to dfx_payload_callback_handler along with client_data, the same
        /// pattern MeasurementData uses with a GCHandle for its double vector.
        /// </summary>
        [DllImport(_dllname)]
        internal static extern void dfx_chunk_data_get_chunk_payload(IntPtr chunk_data, dfx_payload_callback_handler handler, IntPtr client_data, out IntPtr out_error);

        [DllImport(_dllname)]
        internal static extern bool dfx_collector_destroy(IntPtr collector);

        /// <summary>
        /// Builds a native frame from a collector and a pointer to a video frame structure, such as
        /// the one a VideoFrame pins through its GCHandle; the frame handle goes to the collector
        /// calls and is released with dfx_frame_destroy.
        /// </summary>
        [DllImport(_dllname)]
        internal static extern IntPtr dfx_frame_create(IntPtr collector, IntPtr video_frame, out IntPtr out_error);

        /// <summary>
        /// The state comes back as the integer underlying Collector.State; dfx_collector_get_state,
        /// dfx_collector_define_regions and dfx_collector_extract_channels return it the same way.
        /// </summary>
        [DllImport(_dllname)]
        internal static extern Collector.State dfx_collector_start_collection(IntPtr collector, out IntPtr out_error);

        [DllImport(_dllname)]
        internal static extern Collector.State dfx_collector_get_state(IntPtr collector, out IntPtr out_error);

        /// <summary>
        /// Obsolete, so any managed caller gets a compiler warning with this text while the import
        /// still binds. The byte[] is passed as a pointer to its first byte and buflen gives its
        /// length, so a 512-byte response goes with buflen 512.
        /// </summary>
        [Obsolete("dfx_collector_prepare_measurement is deprecated.")]
        [DllImport(_dllname)]
        internal static extern bool dfx_collector_prepare_measurement(IntPtr collector, uint buflen,
            [MarshalAs(UnmanagedType.LPArray)] byte[] responsebuf, out IntPtr out_error);

        /// <summary>
        /// String getters like this one deliver their values through dfx_string_callback_handler;
        /// client_data is whatever pointer the caller supplies, such as a GCHandle to a list, which
        /// its callback casts back as MeasurementData's vector callback does.
        /// </summary>
        [DllImport(_dllname)]
        internal static extern void dfx_collector_get_mode(IntPtr collector, dfx_string_callback_handler handler, IntPtr client_data, out IntPtr out_error);

        /// <summary>
        /// float is 32-bit, so the target rate and the chunk duration cross in single precision; a
        /// value such as 0.1 is not held exactly.
        /// </summary>
        [DllImport(_dllname)]
        internal static extern bool dfx_collector_set_target_fps(IntPtr collector, float targetFps, out IntPtr out_error);

        [DllImport(_dllname)]
        internal static extern bool dfx_collector_set_chunk_duration_seconds(IntPtr collector, float chunkDurationSeconds, out IntPtr out_error);

        [DllImport(_dllname)]
        internal static extern float dfx_collector_get_chunk_duration_seconds(IntPtr collector, out IntPtr out_error);

        /// <summary>
        /// ulong is always 64 bits, so the chunk count crosses as a 64-bit unsigned integer on
        /// every platform.
        /// </summary>
        [DllImport(_dllname)]
        internal static extern bool dfx_collector_set_number_chunks(IntPtr collector, ulong numberChunks, out IntPtr out_error);

        [DllImport(_dllname)]
        internal static extern ulong dfx_collector_get_number_chunks(IntPtr collector, out IntPtr out_error);

        /// <summary>
        /// The string is copied into a null-terminated ANSI buffer for the call; with
        /// BestFitMapping off and ThrowOnUnmappableChar on, a character that has no exact ANSI form
        /// throws instead of being replaced by a look-alike. Every import here that takes a string
        /// uses these same settings.
        /// </summary>
        [DllImport(_dllname, CharSet = CharSet.Ansi, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        internal static extern bool dfx_collector_enable_constraint(IntPtr collector, [MarshalAs(UnmanagedType.LPStr)] string constraintID, out IntPtr out_error);

        [DllImport(_dllname, CharSet = CharSet.Ansi, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        internal static extern bool dfx_collector_disable_constraint(IntPtr collector, [MarshalAs(UnmanagedType.LPStr)] string constraintID, out IntPtr out_error);

        [DllImport(_dllname)]
        internal static extern void dfx_collector_get_enabled_constraints(IntPtr collector, dfx_string_callback_handler handler, IntPtr client_data, out IntPtr out_error);

        [DllImport(_dllname)]
        internal static extern void dfx_collector_get_available_constraints(IntPtr collector, dfx_string_callback_handler handler, IntPtr client_data, out IntPtr out_error);

        /// <summary>
        /// The overall outcome returns as the int behind ConstraintResult (0 good, 1 warn, 2
        /// error), and further detail goes to dfx_constraint_callback_handler with client_data.
        /// </summary>
        [DllImport(_dllname)]
        internal static extern ConstraintResult dfx_collector_check_constraints(IntPtr collector, IntPtr frame, dfx_constraint_callback_handler handler, IntPtr client_data, out IntPtr out_error);

        [DllImport(_dllname, CharSet = CharSet.Ansi, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        internal static extern void dfx_collector_get_constraint_error_message(IntPtr collector, [MarshalAs(UnmanagedType.LPStr)] string violationID, dfx_string_callback_handler handler, IntPtr client_data, out IntPtr out_error);

        /// <summary>
        /// Both key and property are converted to ANSI strings; dfx_collector_set_property takes
        /// the same two-string form.
        /// </summary>
        [DllImport(_dllname, CharSet = CharSet.Ansi, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        internal static extern bool dfx_collector_set_constraints_config(IntPtr collector, [MarshalAs(UnmanagedType.LPStr)] string key, [MarshalAs(UnmanagedType.LPStr)] string property, out IntPtr out_error);

        [DllImport(_dllname, CharSet = CharSet.Ansi, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        internal static extern void dfx_collector_get_constraints_config(IntPtr collector, [MarshalAs(UnmanagedType.LPStr)] string key, dfx_string_callback_handler handler, IntPtr client_data, out IntPtr out_error);

        [DllImport(_dllname)]
        internal static extern void dfx_collector_get_required_pose_point_ids(IntPtr collector, dfx_string_callback_handler handler, IntPtr client_data, out IntPtr out_error);

        /// <summary>
        /// Takes a frame handle from dfx_frame_create and returns the collector state once the
        /// frame has been worked on; extract_channels below has the same shape.
        /// </summary>
        [DllImport(_dllname)]
        internal static extern Collector.State dfx_collector_define_regions(IntPtr collector, IntPtr frame, out IntPtr out_error);

        [DllImport(_dllname)]
        internal static extern Collector.State dfx_collector_extract_channels(IntPtr collector, IntPtr frame, out IntPtr out_error);

        /// <summary>
        /// Chunk readiness, frames still needed and the chunk data are read separately; the handle
        /// from dfx_collector_get_chunk_data is read with dfx_chunk_data_get_chunk_payload and
        /// released with dfx_chunk_data_destroy.
        /// </summary>
        [DllImport(_dllname)]
        internal static extern bool dfx_collector_is_chunk_ready(IntPtr collector, out IntPtr out_error);

        [DllImport(_dllname)]
        internal static extern int dfx_collector_number_frames_needed(IntPtr collector, out IntPtr out_error);

        [DllImport(_dllname)]
        internal static extern IntPtr dfx_collector_get_chunk_data(IntPtr collector, out IntPtr out_error);

        /// <summary>
        /// Obsolete, so callers get a compiler warning with this text; the response buffer is
        /// passed as a byte pointer with buflen as its length, and the returned handle is the kind
        /// MeasurementResult wraps and destroys.
        /// </summary>
        [Obsolete("dfx_collector_decode_measurement_result is deprecated, please use the 'json' protocol with Websocket and parse the JSON results.")]
        [DllImport(_dllname)]
        internal static extern IntPtr dfx_collector_decode_measurement_result(IntPtr collector, uint buflen,
            [MarshalAs(UnmanagedType.LPArray)] byte[] responsebuf, out IntPtr out_error);

        [DllImport(_dllname, CharSet = CharSet.Ansi, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        internal static extern bool dfx_collector_set_property(IntPtr collector, [MarshalAs(UnmanagedType.LPStr)] string key, [MarshalAs(UnmanagedType.LPStr)] string property, out IntPtr out_error);

        [DllImport(_dllname, CharSet = CharSet.Ansi, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        internal static extern void dfx_collector_get_property(IntPtr collector, [MarshalAs(UnmanagedType.LPStr)] string key, dfx_string_callback_handler handler, IntPtr client_data, out IntPtr out_error);

        [DllImport(_dllname, CharSet = CharSet.Ansi, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        internal static extern void dfx_collector_remove_property(IntPtr collector, [MarshalAs(UnmanagedType.LPStr)] string key, out IntPtr out_error);

        /// <summary>
        /// Key and value arrive together through dfx_string_string_callback_handler, a two-string
        /// callback, instead of the single-string one the other getters use.
        /// </summary>
        [DllImport(_dllname)]
        internal static extern void dfx_collector_get_properties(IntPtr collector, dfx_string_string_callback_handler handler, IntPtr client_data, out IntPtr out_error);

        [DllImport(_dllname)]
        internal static extern void dfx_collector_get_last_error_message(IntPtr collector, dfx_string_callback_handler handler, IntPtr client_data, out IntPtr out_error);

        [DllImport(_dllname)]
        internal static extern void dfx_collector_cancel_collection(IntPtr collector, out IntPtr out_error);

        /// <summary>
        /// Takes the same arguments as dfx_collector_cancel_collection; calling it raises a
        /// compiler warning with the Obsolete text.
        /// </summary>
        [Obsolete("dfx_collector_stop_collection is deprecated, please use dfx_collector_cancel_collection instead.")]
        [DllImport(_dllname)]
        internal static extern void dfx_collector_stop_collection(IntPtr collector, out IntPtr out_error);

        [DllImport(_dllname)]
        internal static extern void dfx_collector_force_complete(IntPtr collector, out IntPtr out_error);

        [DllImport(_dllname)]
        internal static extern void dfx_collector_reset_collection(IntPtr collector, out IntPtr out_error);

        /// <summary>
        /// FaceAttribute and FaceValue cross as their int values, so each member's number, such as
        /// 2 for SEX_ASSIGNED_MALE_AT_BIRTH, is what the native side receives.
        /// </summary>
        [DllImport(_dllname, CharSet = CharSet.Ansi, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        internal static extern bool dfx_collector_set_face_attribute_with_enum(IntPtr collector, [MarshalAs(UnmanagedType.LPStr)] string face_id, FaceAttribute key, FaceValue value, out IntPtr out_error);

        /// <summary>
        /// Same key enum as the enum setter, but the value crosses as a 64-bit double, such as 42.0
        /// with AGE_YEARS.
        /// </summary>
        [DllImport(_dllname, CharSet = CharSet.Ansi, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        internal static extern bool dfx_collector_set_face_attribute_with_value(IntPtr collector, [MarshalAs(UnmanagedType.LPStr)] string face_id, FaceAttribute key, double value, out IntPtr out_error);

        [DllImport(_dllname, CharSet = CharSet.Ansi, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        internal static extern bool dfx_collector_set_cloud_results_feedback(IntPtr collector, [MarshalAs(UnmanagedType.LPStr)] string json_cloud_results, out IntPtr out_error);

        /// <summary>
        /// Gives the error text as a raw pointer; the error object itself is released with
        /// dfx_error_destroy.
        /// </summary>
        [DllImport(_dllname)]
        internal static extern IntPtr dfx_error_message(IntPtr error);

        [DllImport(_dllname)]
        internal static extern bool dfx_error_destroy(IntPtr error);

        [DllImport(_dllname)]
        internal static extern bool dfx_face_destroy(IntPtr face);

        /// <summary>
        /// Makes a face from an ANSI identifier; the handle is attached to frames with
        /// dfx_frame_add_face and released with dfx_face_destroy.
        /// </summary>
        [DllImport(_dllname, CharSet = CharSet.Ansi, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        internal static extern IntPtr dfx_face_create([MarshalAs(UnmanagedType.LPStr)] string identifier, out IntPtr out_error);

        [DllImport(_dllname, CharSet = CharSet.Ansi, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        internal static extern void dfx_face_set_identifier(IntPtr face, [MarshalAs(UnmanagedType.LPStr)] string identifier, out IntPtr out_error);

        [DllImport(_dllname)]
        internal static extern IntPtr dfx_face_get_identifier(IntPtr face, out IntPtr out_error);

        /// <summary>
        /// Each rectangle value is a ushort, so position and size are limited to 0 through 65535.
        /// </summary>
        [DllImport(_dllname)]
        internal static extern void dfx_face_set_face_rect(IntPtr face, ushort x, ushort y, ushort width, ushort height, out IntPtr out_error);

        [DllImport(_dllname)]
        internal static extern void dfx_face_set_pose_valid(IntPtr face, bool pose_valid, out IntPtr out_error);

        [DllImport(_dllname)]
        internal static extern void dfx_face_set_detected(IntPtr face, bool detected, out IntPtr out_error);

        /// <summary>
        /// A pose point crosses as separate scalars that match PosePoint's fields: three floats,
        /// the valid and estimated flags, and a float quality.
        /// </summary>
        [DllImport(_dllname, CharSet = CharSet.Ansi, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        internal static extern void dfx_face_add_pose_point(IntPtr face, [MarshalAs(UnmanagedType.LPStr)] string point_name, float x, float y, float z, bool valid, bool estimated, float quality, out IntPtr out_error);

        [DllImport(_dllname, CharSet = CharSet.Ansi, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        internal static extern void dfx_face_add_attribute(IntPtr face, [MarshalAs(UnmanagedType.LPStr)] string attribute_name, double attribute, out IntPtr out_error);

        /// <summary>
        /// Takes no arguments and no error pointer; the handle it returns is the first argument of
        /// every dfx_factory call and of dfx_collector_create.
        /// </summary>
        [DllImport(_dllname)]
        internal static extern IntPtr dfx_factory_create();

        [DllImport(_dllname)]
        internal static extern bool dfx_factory_destroy(IntPtr factory);

        [DllImport(_dllname)]
        internal static extern IntPtr dfx_factory_get_version(IntPtr factory, out IntPtr out_error);

        [DllImport(_dllname)]
        internal static extern IntPtr dfx_factory_get_sdk_id(IntPtr factory, out IntPtr out_error);

        [DllImport(_dllname, CharSet = CharSet.Ansi, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        internal static extern bool dfx_factory_set_mode(IntPtr factory, [MarshalAs(UnmanagedType.LPStr)] string mode, out IntPtr out_error);

        [DllImport(_dllname)]
        internal static extern IntPtr dfx_factory_get_mode(IntPtr factory, out IntPtr out_error);

        [DllImport(_dllname)]
        internal static extern void dfx_factory_get_last_error_message(IntPtr factory, dfx_string_callback_handler handler, IntPtr client_data, out IntPtr out_error);

        [DllImport(_dllname, CharSet = CharSet.Ansi, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        internal static extern void dfx_factory_set_property(IntPtr factory, [MarshalAs(UnmanagedType.LPStr)] string key, [MarshalAs(UnmanagedType.LPStr)] string value, out IntPtr out_error);

        [DllImport(_dllname, CharSet = CharSet.Ansi, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        internal static extern void dfx_factory_get_property(IntPtr factory, [MarshalAs(UnmanagedType.LPStr)] string key, dfx_string_callback_handler handler, IntPtr client_data, out IntPtr out_error);

        [DllImport(_dllname, CharSet = CharSet.Ansi, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        internal static extern void dfx_factory_remove_property(IntPtr factory, [MarshalAs(UnmanagedType.LPStr)] string key, out IntPtr out_error);

        [DllImport(_dllname)]
        internal static extern void dfx_factory_get_valid_properties(IntPtr factory, dfx_string_callback_handler handler, IntPtr client_data, out IntPtr out_error);

        /// <summary>
        /// The study bytes go as a pointer with buflen as their count; initialize and add each have
        /// a variant below that takes a file path instead.
        /// </summary>
        [DllImport(_dllname)]
        internal static extern bool dfx_factory_initialize_study(IntPtr factory, uint buflen,
            [MarshalAs(UnmanagedType.LPArray)] byte[] studybuf, out IntPtr out_error);

        [DllImport(_dllname)]
        internal static extern bool dfx_factory_add_to_study(IntPtr factory, uint buflen,
            [MarshalAs(UnmanagedType.LPArray)] byte[] studybuf, out IntPtr out_error);

        [DllImport(_dllname, CharSet = CharSet.Ansi, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        internal static extern bool dfx_factory_initialize_study_from_file(IntPtr factory, [MarshalAs(UnmanagedType.LPStr)] string pathToFile, out IntPtr out_error);

        [DllImport(_dllname, CharSet = CharSet.Ansi, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        internal static extern bool dfx_factory_add_to_study_from_file(IntPtr factory, [MarshalAs(UnmanagedType.LPStr)] string pathToFile, out IntPtr out_error);

        /// <summary>
        /// Takes only the factory handle and no error pointer; the collector it returns is released
        /// with dfx_collector_destroy.
        /// </summary>
        [DllImport(_dllname)]
        internal static extern IntPtr dfx_collector_create(IntPtr factory);

        [DllImport(_dllname)]
        internal static extern bool dfx_frame_destroy(IntPtr frame);

        [DllImport(_dllname)]
        internal static extern bool dfx_frame_add_face(IntPtr frame, IntPtr face, out IntPtr out_error);

        [DllImport(_dllname, CharSet = CharSet.Ansi, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        internal static extern bool dfx_frame_add_marker(IntPtr frame, [MarshalAs(UnmanagedType.LPStr)] string label, out IntPtr out_error);

        [DllImport(_dllname)]
        internal static extern void dfx_frame_get_markers(IntPtr frame, dfx_string_callback_handler handler, IntPtr client_data, out IntPtr out_error);

        [DllImport(_dllname)]
        internal static extern void dfx_frame_get_desired_face_attributes(IntPtr frame, dfx_string_callback_handler handler, IntPtr client_data, out IntPtr out_error);

        [DllImport(_dllname)]
        internal static extern void dfx_frame_get_desired_device_attributes(IntPtr frame, dfx_string_callback_handler handler, IntPtr client_data, out IntPtr out_error);

        /// <summary>
        /// Device attributes are read and written by key as 64-bit doubles.
        /// </summary>
        [DllImport(_dllname, CharSet = CharSet.Ansi, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        internal static extern double dfx_frame_get_device_attribute(IntPtr frame, [MarshalAs(UnmanagedType.LPStr)] string key, out IntPtr out_error);

        [DllImport(_dllname, CharSet = CharSet.Ansi, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        internal static extern void dfx_frame_set_device_attribute(IntPtr frame, [MarshalAs(UnmanagedType.LPStr)] string key, double value, out IntPtr out_error);

        [DllImport(_dllname)]
        internal static extern void dfx_frame_get_face_identifiers(IntPtr frame, dfx_string_callback_handler handler, IntPtr client_data, out IntPtr out_error);

        [DllImport(_dllname, CharSet = CharSet.Ansi, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        internal static extern void dfx_frame_get_region_names(IntPtr frame, [MarshalAs(UnmanagedType.LPStr)] string face_id, dfx_string_callback_handler handler, IntPtr client_data, out IntPtr out_error);

        /// <summary>
        /// Polygon vertices come through dfx_point_callback_handler, and the histogram import below
        /// uses dfx_matrix_callback_handler in the same way.
        /// </summary>
        [DllImport(_dllname, CharSet = CharSet.Ansi, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        internal static extern void dfx_frame_get_region_polygon(IntPtr frame, [MarshalAs(UnmanagedType.LPStr)] string face_id, [MarshalAs(UnmanagedType.LPStr)] string region_name, dfx_point_callback_handler handler, IntPtr client_data, out IntPtr out_error);

        /// <summary>
        /// Returns an int property of one region of one face; all three strings are converted to
        /// ANSI for the call.
        /// </summary>
        [DllImport(_dllname, CharSet = CharSet.Ansi, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        internal static extern int dfx_frame_get_region_int_property(IntPtr frame, [MarshalAs(UnmanagedType.LPStr)] string face_id, [MarshalAs(UnmanagedType.LPStr)] string region_name, [MarshalAs(UnmanagedType.LPStr)] string property, out IntPtr out_error);

        [DllImport(_dllname, CharSet = CharSet.Ansi, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        internal static extern void dfx_frame_get_region_histogram(IntPtr frame, [MarshalAs(UnmanagedType.LPStr)] string face_id, [MarshalAs(UnmanagedType.LPStr)] string region_name, dfx_matrix_callback_handler handler, IntPtr client_data, out IntPtr out_error);

        /// <summary>
        /// The float[] is blittable, so the marshaller pins it and values the native side writes
        /// into it are seen by the caller; array_size goes with it as the capacity, and
        /// number_metrics comes back through out. Like the three quality and rating imports after
        /// it, it has no error out-pointer.
        /// </summary>
        [DllImport(_dllname)]
        internal static extern bool dfx_frame_get_quality_metrics(IntPtr frame, float iso, float exposure, int array_size, float[] array, out int number_metrics);

        /// <summary>
        /// With no CharSet given, the StringBuilder is marshalled as ANSI; the native side gets a
        /// buffer sized from its Capacity and the text is copied back afterwards, so its Capacity
        /// should be at least feedback_max_size.
        /// </summary>
        [DllImport(_dllname)]
        internal static extern bool dfx_frame_get_star_rating(IntPtr frame, int feedback_max_size, StringBuilder feedback_response, out int rating);

        [DllImport(_dllname)]
        internal static extern bool dfx_frame_get_optical_quality_metrics(IntPtr frame, int array_size, float[] array, out int number_metrics);

        /// <summary>
        /// Same buffer rules as dfx_frame_get_star_rating: the StringBuilder's Capacity should
        /// cover feedback_max_size.
        /// </summary>
        [DllImport(_dllname)]
        internal static extern bool dfx_frame_get_optical_quality_rating(IntPtr frame, int feedback_max_size, StringBuilder feedback_response, out int rating);

        [DllImport(_dllname)]
        internal static extern bool dfx_measurement_data_destroy(IntPtr measurement_data);

        [DllImport(_dllname)]
        internal static extern bool dfx_measurement_data_is_valid(IntPtr measurement_data, out IntPtr out_error);

        [DllImport(_dllname)]
        internal static extern void dfx_measurement_data_get_data_property_keys(IntPtr measurement_data, dfx_string_callback_handler handler, IntPtr client_data, out IntPtr out_error);

        [DllImport(_dllname, CharSet = CharSet.Ansi, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        internal static extern void dfx_measurement_data_get_data_property(IntPtr measurement_data, [MarshalAs(UnmanagedType.LPStr)] string key, dfx_string_callback_handler handler, IntPtr client_data, out IntPtr out_error);

        /// <summary>
        /// The vector arrives through dfx_vector_double_callback_handler; MeasurementData's handler
        /// copies data_length doubles into the list behind client_data.
        /// </summary>
        [DllImport(_dllname)]
        internal static extern void dfx_measurement_data_get_data(IntPtr measurement_data, dfx_vector_double_callback_handler handler, IntPtr client_data, out IntPtr out_error);

        [DllImport(_dllname)]
        internal static extern bool dfx_measurement_result_destroy(IntPtr measurement_result);

        [DllImport(_dllname)]
        internal static extern bool dfx_measurement_result_is_valid(IntPtr measurement_result, out IntPtr out_error);

        [DllImport(_dllname)]
        internal static extern void dfx_measurement_result_get_measurement_property_keys(IntPtr measurement_result, dfx_string_callback_handler handler, IntPtr client_data, out IntPtr out_error);

        [DllImport(_dllname, CharSet = CharSet.Ansi, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        internal static extern void dfx_measurement_result_get_measurement_property(IntPtr measurement_result, [MarshalAs(UnmanagedType.LPStr)] string key, dfx_string_callback_handler handler, IntPtr client_data, out IntPtr out_error);

        [DllImport(_dllname)]
        internal static extern void dfx_measurement_result_get_measurement_data_keys(IntPtr measurement_result, dfx_string_callback_handler handler, IntPtr client_data, out IntPtr out_error);

        /// <summary>
        /// Returns a measurement-data handle for the key; MeasurementResult.GetData turns a zero
        /// handle with no error into null.
        /// </summary>
        [DllImport(_dllname, CharSet = CharSet.Ansi, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        internal static extern IntPtr dfx_measurement_result_get_measurement_data(IntPtr measurement_result, [MarshalAs(UnmanagedType.LPStr)] string key, out IntPtr out_error);

        /// <summary>
        /// The error code text is handed to the string callback instead of being returned.
        /// </summary>
        [DllImport(_dllname)]
        internal static extern void dfx_measurement_result_get_error_code(IntPtr measurement_result, dfx_string_callback_handler handler, IntPtr client_data, out IntPtr out_error);
    }
}

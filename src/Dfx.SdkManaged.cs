/*
 * Declares the managed signatures for callbacks and getter functions exchanged with native code,
 * plus a video frame struct. Each getter takes a handle, a handler delegate and an opaque
 * client_data pointer that the handler also receives, and reports failure through an out error
 * pointer. Strings and buffers cross the boundary as IntPtr, so the managed side must marshal them
 * itself.
 */
using System;
using System.Runtime.InteropServices;

namespace Dfx.Sdk
{
    internal delegate void dfx_constraint_callback_handler(IntPtr client_data, IntPtr string1, ConstraintResult result);
    internal delegate void dfx_float_callback_handler(IntPtr client_data, float value);
    /// <summary>
    /// Delivers a raw buffer as a pointer with row, column and stride counts, so readers must step
    /// rows by stride.
    /// </summary>
    internal delegate void dfx_matrix_callback_handler(IntPtr client_data, UInt16 rows, UInt16 cols, byte pixel_type, Int32 stride, IntPtr data, byte order);
    internal delegate void dfx_payload_callback_handler(IntPtr client_data, bool valid, UInt32 start_frame, uint end_frame, UInt32 chunk_number, UInt32 number_chunks, UInt32 first_chunk_start_time_s, UInt32 start_time_s, UInt32 end_time_s, float duration_s, UInt32 number_payload_bytes, IntPtr payload_data, UInt32 number_metadata_bytes, IntPtr metadata);
    internal delegate void dfx_point_callback_handler(IntPtr client_data, float x, float y);
    internal delegate void dfx_string_callback_handler(IntPtr client_data, IntPtr string1);
    internal delegate void dfx_string_string_callback_handler(IntPtr client_data, IntPtr string1, IntPtr string2);
    internal delegate void dfx_vector_double_callback_handler(IntPtr client_data, UInt32 data_length, IntPtr data);

    /// <summary>
    /// Yields key/value string pairs through the handler.
    /// </summary>
    internal delegate void string_dict_getter(IntPtr getterHandle, dfx_string_string_callback_handler handler, IntPtr client_data, out IntPtr out_error);
    internal delegate void string_getter(IntPtr getterHandle, dfx_string_callback_handler handler, IntPtr client_data, out IntPtr out_error);
    internal delegate void string_getter_fromkey(IntPtr getterHandle, string key, dfx_string_callback_handler handler, IntPtr client_data, out IntPtr out_error);
    internal delegate void string_list_getter(IntPtr getterHandle, dfx_string_callback_handler handler, IntPtr client_data, out IntPtr out_error);
    internal delegate void string_list_getter_fromkey(IntPtr getterHandle, string key, dfx_string_callback_handler handler, IntPtr client_data, out IntPtr out_error);

    /// <summary>
    /// Sequential layout keeps fields in declared order; reordering or inserting fields would shift
    /// every later field.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct VideoFrameStruct
    {
        public UInt16 rows;
        public UInt16 cols;
        public PixelType pixelType;
        public Int32 stride;
        public IntPtr data;
        public ChannelOrder order;
        /// <summary>
        /// Carries both a nanosecond and a millisecond timestamp.
        /// </summary>
        public UInt64 timestamp_ns;
        public UInt32 number;
        public double timestamp_millisec;
    }
}

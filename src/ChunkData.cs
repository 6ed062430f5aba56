/*
 * Wraps a native chunk handle handed out by the collector and copies its payload into a managed
 * Payload object on demand. Reading Payload runs the native getter with a GCHandle to a fresh
 * Payload. PayloadCallbackHandler then fills that object's fields and copies the payload and
 * metadata buffers into byte arrays. Disposal or finalization destroys the native chunk once and
 * clears the pointer.
 */
using System;
using System.Runtime.InteropServices;

namespace Dfx.Sdk
{
    public class ChunkData : IDisposable
    {
        private IntPtr _ptr;
        /// <summary>
        /// Receives the native error pointer of the latest call; each call overwrites it before it
        /// is checked.
        /// </summary>
        private IntPtr _error;

        internal ChunkData(IntPtr chunkData)
        {
            _ptr = chunkData;
        }

        #region Handlers
        /// <summary>
        /// Runs inside dfx_chunk_data_get_chunk_payload while the GCHandle is still allocated. It
        /// touches none of this instance's fields, only the Payload behind client_data.
        /// </summary>
        private void PayloadCallbackHandler(IntPtr client_data,
                                            [MarshalAs(UnmanagedType.Bool)] bool valid,
                                            uint start_frame,
                                            uint end_frame,
                                            uint chunk_number,
                                            uint number_chunks,
                                            uint first_chunk_start_time_s,
                                            uint start_time_s,
                                            uint end_time_s,
                                            float duration_s,
                                            uint number_payload_bytes,
                                            IntPtr payload_data,
                                            uint number_metadata_bytes,
                                            IntPtr metadata)
        {

            var handle = GCHandle.FromIntPtr(client_data);
            var target = handle.Target as Payload;

            target.Valid = valid;
            target.StartFrame = start_frame;
            target.EndFrame = end_frame;
            target.ChunkNumber = chunk_number;
            target.NumberChunks = number_chunks;
            target.FirstChunkStartTime_s = first_chunk_start_time_s;
            target.StartTime_s = start_time_s;
            target.EndTime_s = end_time_s;
            target.Duration_s = duration_s;


            // Byte counts come from the native side and the arrays are sized exactly to them, so a
            // count of 0 gives an empty array and Marshal.Copy copies nothing.
            target.PayloadData = new Byte[number_payload_bytes];
            Marshal.Copy(payload_data, target.PayloadData, 0, target.PayloadData.Length);

            target.Metadata = new Byte[number_metadata_bytes];
            Marshal.Copy(metadata, target.Metadata, 0, target.Metadata.Length);
        }

        #endregion

        #region Properties
        public Payload Payload
        {
            get
            {
                // Each read calls native code again and returns a new Payload; if the callback is
                // never invoked, the object keeps its default field values.
                Payload payload = null;

                if (_ptr != IntPtr.Zero)
                {
                    payload = new Payload();
                    GCHandle handle = GCHandle.Alloc(payload);

                    NativeMethods.dfx_chunk_data_get_chunk_payload(_ptr,
                                                    PayloadCallbackHandler,
                                                    GCHandle.ToIntPtr(handle),
                                                    out _error);

                    // Freed before the error check so a thrown exception does not leave the handle
                    // allocated.
                    handle.Free();

                    Error.CheckAndThrow(_error);
                }

                return payload;
            }
        }
        #endregion

        #region Dispose
        private bool disposed = false;

        protected virtual void Dispose(bool disposing)
        {
            // The flag keeps dfx_chunk_data_destroy from running twice when Dispose is followed by
            // the finalizer or by a second Dispose call. The cleared pointer makes Payload return
            // null afterwards.
            if (!disposed)
            {
                if (_ptr != IntPtr.Zero)
                {
                    NativeMethods.dfx_chunk_data_destroy(_ptr);
                    _ptr = IntPtr.Zero;
                }

                disposed = true;
            }
        }

        ~ChunkData()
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

using System;
using System.Runtime.InteropServices;

namespace Dfx.Sdk
{
    /// <summary>
    /// Keeps a frame description pinned so that its address stays fixed while native code reads it.
    /// Dispose releases the pin.
    /// </summary>
    public class VideoFrame : IDisposable
    {
        internal GCHandle _handle;

        private VideoFrameStruct _videoframe;

        #region IDisposable Support

        private bool disposed = false; // To detect redundant calls

        public VideoFrame(ushort rows, ushort cols, PixelType pixelType, int stride, IntPtr data, ChannelOrder order,
            double timestamp_millisec, uint number)
        {
            _videoframe = new VideoFrameStruct
            {
                rows = rows,
                cols = cols,
                pixelType = pixelType,
                stride = stride,
                data = data,
                order = order,
                number = number,
                timestamp_millisec = timestamp_millisec
            };
            
            // Pinning boxes a copy of the struct, so later changes to _videoframe do not reach the
            // pinned copy. Only the data pointer is stored; the pixel memory is not pinned or
            // copied here.
            _handle = GCHandle.Alloc(_videoframe, GCHandleType.Pinned);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                // The IsAllocated check makes sure Free runs only once.
                if (_handle.IsAllocated)
                {
                    _handle.Free();
                }
                disposed = true;
            }
        }

        // This code added to correctly implement the disposable pattern.
        ~VideoFrame()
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

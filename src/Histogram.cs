/*
 * Holds a managed copy of a native matrix together with its shape, stride, pixel type and channel
 * order.
 */
using System;
using System.Runtime.InteropServices;

namespace Dfx.Sdk
{
    public class Histogram
    {
        public UInt16 Rows;
        public UInt16 Rols;
        public int Stride;
        public PixelType PixelType;
        public Byte[] Data;
        public ChannelOrder Order;

        internal Histogram(ushort rows, ushort cols, byte pixelType, int stride, IntPtr data, byte order)
        {
            Rows = rows;
            Rols = cols;
            PixelType = (PixelType)pixelType;
            Stride = stride;
            Order = (ChannelOrder)order;

            // With rows 4, cols 5 and pixelType 0, data_len is 4 * 5 * 1 = 20 bytes; Stride is
            // stored but does not enter the size.
            int data_len = rows * cols * ((pixelType + 8) / 8);  // number of bits in pixeltype / 8 = number of bytes

            Data = new byte[data_len];

            Marshal.Copy(data, Data, 0, data_len);
        }
    }

}

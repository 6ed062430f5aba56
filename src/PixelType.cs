namespace Dfx.Sdk 
{ 
    /// <summary>
    /// Supported image pixel types.
    /// </summary>
    public enum PixelType : byte
    {
        /// <summary>
        /// <para>8 bit, color or not (1 channel).</para>
        /// <para>Y800 https://www.fourcc.org/y800/</para>
        /// </summary>
        TYPE_8UC1 = 0,

        /// <summary>
        /// <para>8 bit, 2 channels.</para>
        /// <para>YUY2 https://www.fourcc.org/pixel-format/yuv-yuy2/</para>
        /// </summary>
        TYPE_8UC2 = 8,

        /// <summary>
        /// <para>8 bit, 3 channels red, green, blue.</para> 
        /// <para>RGB3 https://www.fourcc.org/rgb/</para>
        /// </summary>
        TYPE_8UC3 = 16,

        /// <summary>
        /// <para>8 bit, 4 channels red, green, blue, and alpha (blend).</para>
        /// <para>RGBA https://www.fourcc.org/rgb/</para>
        /// </summary>
        TYPE_8UC4 = 24
    };
}

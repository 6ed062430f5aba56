/*
 * Numbers the pixel channel layouts a video frame can declare, held in one byte.
 */
namespace Dfx.Sdk
{
    public enum ChannelOrder : byte
    {
        BGR = 1,
        RGB = 2,
        BGRA = 3,
        RGBA = 4,
        INFRARED = 5,
        INFRARED888 = 6,
        BGR_INFRARED = 7,
        RGB_INFRARED = 8,
        GRAY = 9
    }
}

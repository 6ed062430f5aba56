using System.Runtime.InteropServices;

namespace Dfx.Sdk.Tests
{
    /// <summary>
    /// What a caller hands the library: a collector from a factory with a study, and 40 x 40 BGR
    /// frames of one background level with the face's rect (10, 10, 20, 20) in one colour.
    /// </summary>
    internal static class Given
    {
        public const ushort Size = 40;
        public static readonly byte[] Skin = { 60, 120, 180 };

        public static Collector Collector()
        {
            var factory = new Factory();
            factory.InitializeStudy(new byte[] { 1, 2, 3 });
            return factory.CreateCollector();
        }

        public static Frame Frame(Collector collector, uint number = 0, byte[] bgr = null, byte background = 128)
        {
            bgr ??= Skin;
            var pixels = new byte[Size * Size * 3];
            for (int i = 0; i < pixels.Length; i++)
            {
                int x = i / 3 % Size, y = i / 3 / Size;
                pixels[i] = x >= 10 && x < 30 && y >= 10 && y < 30 ? bgr[i % 3] : background;
            }

            var handle = GCHandle.Alloc(pixels, GCHandleType.Pinned);
            try
            {
                using var video = new VideoFrame(Size, Size, PixelType.TYPE_8UC3, Size * 3, handle.AddrOfPinnedObject(),
                                                 ChannelOrder.BGR, number * 500.0, number);
                return collector.CreateFrame(video);
            }
            finally
            {
                handle.Free();
            }
        }

        /// <summary>
        /// A detected face on the rect, with each pose point that the collector requires.
        /// </summary>
        public static Face Face(Collector collector, string id = "face1", ushort x = 10)
        {
            var face = new Face(id);
            face.SetRect(x, 10, 20, 20);
            face.Detected = true;
            face.PoseValid = true;
            foreach (var name in collector.GetRequiredPosePointIds())
            {
                face.AddPosePoint(name, new PosePoint(20, 20, 0, true, false, 1));
            }
            return face;
        }

        /// <summary>
        /// A frame with that face added and its regions defined.
        /// </summary>
        public static Frame FaceFrame(Collector collector, uint number = 0, byte[] bgr = null)
        {
            var frame = Frame(collector, number, bgr);
            frame.AddFace(Face(collector));
            collector.DefineRegions(frame);
            return frame;
        }
    }
}

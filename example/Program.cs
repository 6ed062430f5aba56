/*
 * Runs one whole collection from start to finish. A factory given a study makes a collector, which
 * is started and then fed synthetic frames until its state reaches COMPLETED. On each pass the
 * code repaints one pinned pixel buffer and wraps it as a frame with one face. It then reports
 * failed constraints, defines regions and extracts channels, printing each payload handed back.
 * Last, a hand-written result text is decoded and each data series is printed with its unit.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Dfx.Sdk.Example
{
    /// <summary>
    /// A caller's part of one whole collection: a factory, a study and a collector, frames of its
    /// own with a face in them, each chunk as it comes, and a decoded measurement result.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// Paint's skin rect and the face rect set below, x 50..109 and y 30..89, both fit inside
        /// these 160 columns by 120 rows.
        /// </summary>
        private const ushort Rows = 120, Cols = 160;

        private static void Main()
        {
            using var factory = new Factory();
            Console.WriteLine($"dfx {About.Version}, SDK id {factory.SdkId}");
            factory.InitializeStudy(Encoding.ASCII.GetBytes("example study"));

            using var collector = factory.CreateCollector();
            // 30 fps with 1-second chunks over 3 chunks makes about 90 frames pass through the
            // loop. The tests make 3 frames per chunk from 10 fps and 0.3 s.
            collector.TargetFps = 30;
            collector.ChunkDuration = 1;
            collector.NumberChunks = 3;
            collector.StartCollection();

            // 8UC3 uses three bytes per pixel: 120 × 160 × 3 = 57,600 bytes, with 480 bytes per
            // row as the stride below says.
            var pixels = new byte[Rows * Cols * 3];
            // The buffer is pinned once, so the address handed to each VideoFrame stays fixed
            // while the GC runs. It is freed only after the loop.
            var pinned = GCHandle.Alloc(pixels, GCHandleType.Pinned);
            for (uint number = 0; collector.CurrentState != Collector.State.COMPLETED; number++)
            {
                // The face level cycles from 150 to 157, so frame 9 is painted at 151.
                Paint(pixels, (byte)(150 + number % 8));
                // The timestamp steps by 1000/30 per frame, so frame 30 gets 1000.0.
                using var video = new VideoFrame(Rows, Cols, PixelType.TYPE_8UC3, Cols * 3, pinned.AddrOfPinnedObject(),
                                                 ChannelOrder.BGR, number * 1000.0 / 30, number);
                using var frame = collector.CreateFrame(video);
                using var face = new Face("face1");
                face.SetRect(50, 30, 60, 60);
                face.Detected = true;
                face.PoseValid = true;
                // Every required pose point goes at (80, 60), the centre of the 60 × 60 rect at
                // (50, 30).
                foreach (var id in collector.GetRequiredPosePointIds())
                {
                    face.AddPosePoint(id, new PosePoint(80, 60, 0, true, false, 1));
                }
                frame.AddFace(face);

                if (collector.CheckConstraints(frame, out var details) != ConstraintResult.GOOD)
                {
                    Console.WriteLine($"frame {number}: constraints {string.Join(", ", details)}");
                }
                // Regions must exist before ExtractChannels. The tests show that extracting a
                // frame without them throws.
                collector.DefineRegions(frame);
                if (collector.ExtractChannels(frame) == Collector.State.CHUNKREADY)
                {
                    using var chunk = collector.ChunkData;
                    Console.WriteLine(chunk.Payload);
                }
            }
            pinned.Free();
            Console.WriteLine($"Collection {collector.CurrentState}");

            var text = "property job_id example\ndata HR_BPM 71.5 72.0 72.4\ndata-property HR_BPM unit bpm\n";
#pragma warning disable CS0618 // the deprecated decoder is what reads a result here
            using var result = collector.DecodeMeasurementResult(Encoding.ASCII.GetBytes(text));
#pragma warning restore CS0618
            foreach (var key in result.DataKeys)
            {
                using var data = result.GetData(key);
                Console.WriteLine($"{key}: {string.Join(", ", data.Data)} {data.GetProperty("unit")}");
            }
        }

        /// <summary>
        /// A gray background with a skin-coloured face rect whose level is given.
        /// </summary>
        private static void Paint(byte[] pixels, byte level)
        {
            // Skin is B, G, R derived from the level, so 150 gives 75, 105, 150.
            byte[] skin = { (byte)(level / 2), (byte)(level * 7 / 10), level };
            for (int i = 0; i < pixels.Length; i++)
            {
                // Byte i belongs to pixel i / 3. For example, byte 14,550 is pixel 4,850, at x 50
                // and y 30, the rect's top-left corner.
                int x = i / 3 % Cols, y = i / 3 / Cols;
                pixels[i] = x >= 50 && x < 110 && y >= 30 && y < 90 ? skin[i % 3] : (byte)90;
            }
        }
    }
}

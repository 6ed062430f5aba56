/*
 * Exercises faces and frames built from Given's 40 × 40 BGR images, which carry a Skin-coloured
 * face rect at (10, 10, 20, 20). Faces keep their id, pose points and attributes, and frames keep
 * faces, markers and device attributes. CreateFrame refuses a stride too small for the width.
 * After DefineRegions each region reports a rectangle, sizes, pixel count and histogram. Quality
 * metrics and ratings work only when the frame has a face.
 */
using System;
using System.Runtime.InteropServices;
using Xunit;

namespace Dfx.Sdk.Tests
{
    public class FrameTests
    {
        [Fact]
        public void FaceKeepsWhatItIsGiven()
        {
            using var collector = Given.Collector();
            using var frame = Given.Frame(collector);
            using var face = new Face("first");

            // Regions are looked up later by this new id, face9, not by the id given to the
            // constructor.
            face.Identifier = "face9";
            face.SetRect(10, 10, 20, 20);
            face.Detected = true;
            face.PoseValid = true;
            face.AddPosePoint("nose_tip", new PosePoint(20, 22, 0, true, false, 0.9f));
            face.AddAttribute("head_yaw", 3);
            frame.AddFace(face);
            collector.DefineRegions(frame);

            Assert.Equal("face9", face.Identifier);
            Assert.Equal(22, face.PosePoints["nose_tip"].Y);
            // Adding head_yaw to the face does not put it in the frame's list of desired face
            // attributes.
            Assert.DoesNotContain("head_yaw", frame.DesiredFaceAttributes);
            Assert.NotEmpty(frame.GetRegionNames("face9"));
        }

        [Fact]
        public void EmptyFaceIdentifierFails()
        {
            Assert.Throws<Exception>(() => new Face(""));
            using var face = new Face("face1");
            // An empty id throws, and the failed set keeps the old id.
            Assert.Throws<Exception>(() => face.Identifier = "");
            Assert.Equal("face1", face.Identifier);
        }

        [Fact]
        public void FrameKeepsFacesMarkersAndDeviceAttributes()
        {
            using var collector = Given.Collector();
            using var frame = Given.Frame(collector);
            // The desired lists are captured first so the changes can be compared afterwards.
            var desiredDevice = frame.DesiredDeviceAttributes;
            var desiredFace = frame.DesiredFaceAttributes;

            Assert.True(frame.AddFace(new Face("a")));
            Assert.True(frame.AddFace(new Face("b")));
            Assert.True(frame.AddMarker("start"));
            frame.SetDeviceAttribute(desiredDevice[0], 400);

            Assert.Equal(new[] { "a", "b" }, frame.FaceIdentifiers);
            Assert.Equal(new[] { "start" }, frame.Markers);
            Assert.Equal(400, frame.GetDeviceAttribute(desiredDevice[0]));
            // Setting a device attribute removes it from the desired list, leaving the rest in
            // order.
            Assert.Equal(desiredDevice.GetRange(1, desiredDevice.Count - 1), frame.DesiredDeviceAttributes);
            Assert.Equal(desiredFace, frame.DesiredFaceAttributes);
            Assert.Throws<Exception>(() => frame.GetDeviceAttribute("missing"));
        }

        [Fact]
        public void FrameWhoseStrideDoesNotFitIsRefused()
        {
            using var collector = Given.Collector();
            var pixels = new byte[4 * 4 * 3];
            var handle = GCHandle.Alloc(pixels, GCHandleType.Pinned);
            // A stride of 4 bytes cannot hold 4 pixels of 3 bytes each, which need 12, so
            // CreateFrame throws.
            using var video = new VideoFrame(4, 4, PixelType.TYPE_8UC3, 4, handle.AddrOfPinnedObject(), ChannelOrder.BGR, 0, 0);

            Assert.Throws<Exception>(() => collector.CreateFrame(video));
            handle.Free();
        }

        [Fact]
        public void RegionDetailsDescribeEachRegion()
        {
            using var collector = Given.Collector();
            using var frame = Given.FaceFrame(collector);

            var names = frame.GetRegionNames("face1");
            var polygon = frame.GetRegionPolygon("face1", names[0]);
            int width = frame.GetRegionIntProperty("face1", names[0], "width");
            int height = frame.GetRegionIntProperty("face1", names[0], "height");
            var histogram = frame.GetRegionHistogram("face1", names[0]);

            // Each face gets three regions.
            Assert.Equal(3, names.Count);
            // Point 2 is point 0 moved by width and height, and points 1 and 3 share its x and y,
            // so the polygon is an axis-aligned rectangle.
            Assert.Equal(new[] { polygon[0].X + width, polygon[0].Y + height }, new[] { polygon[2].X, polygon[2].Y });
            Assert.Equal(new[] { polygon[1].X, polygon[3].Y }, new[] { polygon[2].X, polygon[2].Y });
            // The region lies inside the face rect, x 10..30.
            Assert.True(polygon[0].X >= 10 && polygon[2].X <= 30);
            Assert.Equal(width * height, frame.GetRegionIntProperty("face1", names[0], "pixel_count"));
            // The histogram holds 256 four-byte bins, 1,024 bytes in all.
            Assert.Equal(256 * 4, histogram.Data.Length);
            // The face is one colour, so every region pixel falls into bin 120, read at byte
            // offset 480.
            Assert.Equal((uint)(width * height), BitConverter.ToUInt32(histogram.Data, 120 * 4));
        }

        [Fact]
        public void RegionDetailsOfUnknownNamesFail()
        {
            using var collector = Given.Collector();
            using var frame = Given.FaceFrame(collector);

            // An unknown face, region or property name each throws.
            Assert.Throws<Exception>(() => frame.GetRegionNames("face2"));
            Assert.Throws<Exception>(() => frame.GetRegionPolygon("face1", "chin"));
            Assert.Throws<Exception>(() => frame.GetRegionIntProperty("face1", "forehead", "depth"));
            Assert.Throws<Exception>(() => frame.GetRegionHistogram("face2", "forehead"));
        }

        [Fact]
        public void QualityComesFromTheFacePixels()
        {
            using var collector = Given.Collector();
            using var frame = Given.FaceFrame(collector);

            Assert.Equal(new[] { 120f, 0, 0 }, frame.GetQualityMetrics());
            // maxQualityMetrics caps the count, keeping the first two of the three values.
            Assert.Equal(new[] { 120f, 0 }, frame.GetQualityMetrics(maxQualityMetrics: 2));
            Assert.Equal(new[] { 120f, 0, 0 }, frame.GetOpticalQualityMetrics());
            // Each rating is returned as a score with a text that gives the reasons.
            Assert.Equal((3.0, "rating 3: low contrast, blurry"), frame.GetStarRating());
            Assert.Equal((3.0, "rating 3: narrow dynamic range"), frame.GetOpticalRating());
        }

        [Fact]
        public void QualityOfFrameWithoutFaceIsNotCalculated()
        {
            using var collector = Given.Collector();
            using var frame = Given.Frame(collector);

            Assert.Throws<Exception>(() => frame.GetQualityMetrics());
            Assert.Throws<Exception>(() => frame.GetOpticalQualityMetrics());
            // Without a face nothing is computed, and the ratings' messages say "not calculated".
            Assert.Contains("not calculated", Assert.Throws<Exception>(() => frame.GetStarRating()).Message);
            Assert.Contains("not calculated", Assert.Throws<Exception>(() => frame.GetOpticalRating()).Message);
        }
    }
}

/*
 * Checks what a collector from Given keeps and refuses: settings and properties, constraint checks
 * and their configuration, per-face user information in chunk metadata, the measurement-result
 * text decoder and cloud feedback. Refused settings throw ArgumentOutOfRangeException, whose inner
 * exception carries the reason. Refused face information and feedback return false instead,
 * leaving the reason in LastErrorMessage. Unknown keys and malformed input throw.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Xunit;

namespace Dfx.Sdk.Tests
{
    public class CollectorTests
    {
        [Fact]
        public void KeepsSettingsAndProperties()
        {
            using var collector = Given.Collector();

            collector.TargetFps = 25;
            collector.ChunkDuration = 2.5f;
            collector.NumberChunks = 4;
            collector.SetProperty("camera", "front");
            collector.SetProperty("light", "day");
            // Removing "light" leaves only "camera" in GetProperties.
            collector.RemoveProperty("light");

            // Mode is taken from the factory, which defaults to discrete.
            Assert.Equal("discrete", collector.Mode);
            Assert.Equal(2.5f, collector.ChunkDuration);
            Assert.Equal(4UL, collector.NumberChunks);
            Assert.Equal("front", collector.GetProperty("camera"));
            Assert.Equal(new Dictionary<string, string> { ["camera"] = "front" }, collector.GetProperties());
            // After only successful calls, LastErrorMessage is empty.
            Assert.Equal("", collector.LastErrorMessage);
        }

        [Fact]
        public void RefusedSettingsThrowWithTheReason()
        {
            using var collector = Given.Collector();

            var fps = Assert.Throws<ArgumentOutOfRangeException>(() => collector.TargetFps = 0);
            // The inner exception's message is the same text that LastErrorMessage reports.
            Assert.Equal(collector.LastErrorMessage, fps.InnerException.Message);
            Assert.Throws<ArgumentOutOfRangeException>(() => collector.ChunkDuration = -1);
            var chunks = Assert.Throws<ArgumentOutOfRangeException>(() => collector.NumberChunks = 0);
            Assert.Contains("number of chunks", chunks.InnerException.Message);

            // The refused 0 leaves NumberChunks at 1, the value it had before any setting.
            Assert.Equal(1UL, collector.NumberChunks);
        }

        [Fact]
        public void ChecksEnabledConstraintsOnTheFrame()
        {
            using var collector = Given.Collector();
            using var frame = Given.FaceFrame(collector);

            // The details hold one result per enabled constraint, so with all enabled their keys
            // match the available list.
            var result = collector.CheckConstraints(frame, out var details);

            Assert.Equal(ConstraintResult.GOOD, result);
            Assert.Equal(collector.GetAvailableConstraints(), details.Keys);
            Assert.Equal(collector.GetAvailableConstraints(), collector.GetEnabledConstraints());
            Assert.NotEmpty(collector.GetRequiredPosePointIds());
        }

        [Fact]
        public void ConstraintsFindWhatIsWrongWithTheFace()
        {
            using var collector = Given.Collector();
            using var empty = Given.Frame(collector);
            // A 20-pixel face at x 25 has its centre at 35 in a 40-pixel frame, away from the
            // frame centre at 20.
            using var offCentre = Given.Frame(collector);
            offCentre.AddFace(Given.Face(collector, x: 25));
            // The face pixels are 10, 10, 10, far darker than Skin.
            using var dark = Given.Frame(collector, bgr: new byte[] { 10, 10, 10 });
            dark.AddFace(Given.Face(collector));
            using var noPosePoints = Given.Frame(collector);
            // This face has a rect and is detected, but it has no pose points and PoseValid is not
            // set.
            var face = new Face("bare");
            face.SetRect(10, 10, 20, 20);
            face.Detected = true;
            noPosePoints.AddFace(face);

            // A missing face is an ERROR overall, while the other faults below only WARN.
            Assert.Equal(ConstraintResult.ERROR, collector.CheckConstraints(empty, out var none));
            Assert.Equal(ConstraintResult.ERROR, none["face_detected"]);
            Assert.Equal(ConstraintResult.WARN, collector.CheckConstraints(offCentre, out var off));
            Assert.Equal(ConstraintResult.WARN, off["face_centered"]);
            collector.CheckConstraints(dark, out var darkResults);
            Assert.Equal(ConstraintResult.WARN, darkResults["face_lighting"]);
            collector.CheckConstraints(noPosePoints, out var bare);
            Assert.Equal(ConstraintResult.WARN, bare["pose_points"]);
            // The bare face's rect 10..29 is centred at 20, the frame centre, so centring passes.
            Assert.Equal(ConstraintResult.GOOD, bare["face_centered"]);
        }

        [Fact]
        public void DisabledConstraintIsNotChecked()
        {
            using var collector = Given.Collector();
            using var empty = Given.Frame(collector);

            Assert.True(collector.DisableConstraint("face_detected"));
            // With face_detected disabled, the empty frame passes and that key is left out of the
            // details.
            Assert.Equal(ConstraintResult.GOOD, collector.CheckConstraints(empty, out var details));
            Assert.False(details.ContainsKey("face_detected"));

            Assert.True(collector.EnableConstraint("face_detected"));
            Assert.Contains("face_detected", collector.GetEnabledConstraints());
            // Both Enable and Disable return false for an unknown id rather than throwing.
            Assert.False(collector.EnableConstraint("no_such_constraint"));
            Assert.False(collector.DisableConstraint("no_such_constraint"));
        }

        [Fact]
        public void ConstraintMessagesAndConfig()
        {
            using var collector = Given.Collector();

            var messages = new HashSet<string>();
            foreach (var id in collector.GetAvailableConstraints())
            {
                // Each message goes into a set, so equal counts mean that no two constraints share
                // a message.
                messages.Add(collector.GetConstraintsErrorMessage(id));
            }
            Assert.Equal(collector.GetAvailableConstraints().Count, messages.Count);
            Assert.Throws<Exception>(() => collector.GetConstraintsErrorMessage("no_such_constraint"));

            // Config values are set and read back as strings; an unknown key throws on read.
            Assert.True(collector.SetConstraintsConfig("max_offset", "0.3"));
            Assert.Equal("0.3", collector.GetConstraintsConfig("max_offset"));
            Assert.Throws<Exception>(() => collector.GetConstraintsConfig("missing"));
        }

        [Fact]
        public void FaceInformationTravelsInTheChunkMetadata()
        {
            using var collector = Given.Collector();
            // 1 fps × 1 s makes one frame per chunk, so a single extraction yields the chunk
            // checked here.
            collector.TargetFps = 1;
            collector.ChunkDuration = 1;

            Assert.True(collector.SetFaceInformation("face1", UserInformation.Basic.SexAssignedAtBirth, UserInformation.SexAssignedAtBirth.Female));
            Assert.True(collector.SetFaceInformation("face1", UserInformation.Basic.AgeInYears, 42));
            Assert.True(collector.SetFaceInformation("face1", UserInformation.Medical.Diabetes, UserInformation.Diabetes.Type2));
            Assert.True(collector.SetFaceInformation("face1", UserInformation.Medical.IsSmoker, true));
            collector.StartCollection();
            collector.ExtractChannels(Given.FaceFrame(collector));
            using var chunk = collector.ChunkData;

            var metadata = Encoding.ASCII.GetString(chunk.Payload.Metadata);
            // Enum values are written as upper-case names, the bool true as 1 and the int age as
            // 42.
            Assert.Contains("user face1 SEX_ASSIGNED_AT_BIRTH SEX_ASSIGNED_FEMALE_AT_BIRTH", metadata);
            Assert.Contains("user face1 AGE_YEARS 42", metadata);
            Assert.Contains("user face1 DIABETES DIABETES_TYPE2", metadata);
            Assert.Contains("user face1 SMOKER 1", metadata);
        }

        [Fact]
        public void RefusedFaceInformationGivesFalseWithTheReason()
        {
            using var collector = Given.Collector();

            // A weight of 0.0 is refused with a reason that names the value.
            Assert.False(collector.SetFaceInformation("face1", UserInformation.Basic.WeightInKg, 0.0));
            Assert.Contains("does not take value 0", collector.LastErrorMessage);
            // An int for an enum field and a bool for Diabetes are each refused by returning
            // false.
            Assert.False(collector.SetFaceInformation("face1", UserInformation.Basic.SexAssignedAtBirth, 2));
            Assert.False(collector.SetFaceInformation("face1", UserInformation.Medical.Diabetes, true));
            // An empty face id throws instead of returning false.
            Assert.Throws<Exception>(() => collector.SetFaceInformation("", UserInformation.Basic.AgeInYears, 42));
        }

        [Fact]
        public void DecodesMeasurementResult()
        {
            using var collector = Given.Collector();
            // A property keeps the rest of its line, "12 a". A data line lists numbers after its
            // key. A data line with no numbers yields an invalid, empty series.
            var text = "property job_id 12 a\ndata HR_BPM 71.5 72\ndata-property HR_BPM unit bpm\ndata SNR\n";

            using var result = collector.DecodeMeasurementResult(Encoding.ASCII.GetBytes(text));
            using var heartRate = result.GetData("HR_BPM");
            using var snr = result.GetData("SNR");

            Assert.True(result.IsValid);
            Assert.Equal("OK", result.ErrorCode);
            Assert.Equal(new[] { "job_id" }, result.PropertyKeys);
            Assert.Equal("12 a", result.GetProperty("job_id"));
            Assert.Equal(new[] { "HR_BPM", "SNR" }, result.DataKeys);
            // An unknown data key returns null, but an unknown property key throws, as the next
            // test shows.
            Assert.Null(result.GetData("missing"));
            Assert.True(heartRate.IsValid);
            Assert.Equal(new[] { 71.5, 72 }, heartRate.Data);
            Assert.Equal(new[] { "unit" }, heartRate.PropertyKeys);
            Assert.Equal("bpm", heartRate.GetProperty("unit"));
            Assert.False(snr.IsValid);
            Assert.Empty(snr.Data);
        }

        [Fact]
        public void MeasurementResultErrors()
        {
            using var collector = Given.Collector();

            // An error line makes the result invalid and sets ErrorCode to the code that follows.
            using var failed = collector.DecodeMeasurementResult(Encoding.ASCII.GetBytes("error LOW_SNR\n"));
            Assert.False(failed.IsValid);
            Assert.Equal("LOW_SNR", failed.ErrorCode);
            Assert.Throws<Exception>(() => failed.GetProperty("missing"));

            var bad = Assert.Throws<Exception>(() => collector.DecodeMeasurementResult(Encoding.ASCII.GetBytes("data HR 1\ndata HR x\n")));
            Assert.Contains("Line 2", bad.Message);
            Assert.Contains("data HR x", bad.Message);
            // An unknown keyword and empty input each throw.
            Assert.Throws<Exception>(() => collector.DecodeMeasurementResult(Encoding.ASCII.GetBytes("result 1")));
            Assert.Throws<Exception>(() => collector.DecodeMeasurementResult(new byte[0]));
        }

        [Fact]
        public void CloudResultsFeedbackTakesJsonObject()
        {
            using var collector = Given.Collector();

            Assert.True(collector.SetCloudResultsFeedback("{\"HR_BPM\": 72}"));
            // An empty feedback string is refused with a reason mentioning "empty".
            Assert.False(collector.SetCloudResultsFeedback(""));
            Assert.Contains("empty", collector.LastErrorMessage);
        }
    }
}

/*
 * Drives a collector at 10 fps through whole collections using Given's frames with regions
 * defined. The tests check chunk boundaries, timing and payload bytes. They also check that
 * ForceComplete turns a partial chunk into the last chunk, and that cancel, stop and reset return
 * to WAITING with different chunk numbering. Last, they check that calls made before starting,
 * made twice, or given frames without a face throw and leave no chunk.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Xunit;

namespace Dfx.Sdk.Tests
{
    public class CollectionTests
    {
        /// <summary>
        /// At 10 fps a chunk holds 10 × seconds frames, so 0.3 s gives 3 frames and 0.1 s gives 1.
        /// </summary>
        private static Collector NewCollector(float seconds, ulong chunks)
        {
            var collector = Given.Collector();
            collector.TargetFps = 10;
            collector.ChunkDuration = seconds;
            collector.NumberChunks = chunks;
            return collector;
        }

        [Fact]
        public void CollectsChunksOfChannelMeansUntilCompleted()
        {
            using var collector = NewCollector(0.3f, 2);
            var payloads = new List<Payload>();

            Assert.Equal(Collector.State.COLLECTING, collector.StartCollection());
            for (uint n = 0; n < 6; n++)
            {
                // The count falls 3, 2, 1 inside each chunk; at n = 4 it is 3 - 1 = 2.
                Assert.Equal(3 - (int)n % 3, collector.NumberFramesNeeded);
                var state = collector.ExtractChannels(Given.FaceFrame(collector, n));
                // Frames 2 and 5 each close a 3-frame chunk.
                if (n % 3 == 2)
                {
                    Assert.Equal(Collector.State.CHUNKREADY, state);
                    Assert.True(collector.ChunkReady);
                    using var chunk = collector.ChunkData;
                    payloads.Add(chunk.Payload);
                }
            }

            Assert.Equal(Collector.State.COMPLETED, collector.CurrentState);
            // After the last chunk is taken nothing is pending, so ChunkData is null.
            Assert.Null(collector.ChunkData);
            var (first, second) = (payloads[0], payloads[1]);
            // The 108 bytes are 27 floats: 3 frames × 3 regions × 3 channels. Each float is a
            // region's channel mean, which equals Skin[i % 3] because the face is one colour.
            var values = new float[first.PayloadData.Length / 4];
            Buffer.BlockCopy(first.PayloadData, 0, values, 0, first.PayloadData.Length);
            Assert.Equal(Enumerable.Range(0, 27).Select(i => (float)Given.Skin[i % 3]), values);
            var metadata = Encoding.ASCII.GetString(first.Metadata);
            Assert.StartsWith("regions face1:forehead face1:left_cheek face1:right_cheek\nchannels BGR\nframes 3\n", metadata);
            // Given stamps frame n at n × 500, so frame 2 at 1000 gives an end time of 1 s for
            // frames 0..2.
            Assert.Equal((true, 0u, 2u, 0u, 2u, 0u, 1u, 1f), (first.Valid, first.StartFrame, first.EndFrame, first.ChunkNumber, first.NumberChunks, first.StartTime_s, first.EndTime_s, first.Duration_s));
            // The second chunk covers frames 3..5 and still carries the first chunk's start time
            // of 0.
            Assert.Equal((3u, 5u, 1u, 0u, 1u, 2u), (second.StartFrame, second.EndFrame, second.ChunkNumber, second.FirstChunkStartTime_s, second.StartTime_s, second.EndTime_s));
            // The copy keeps the same payload bytes and prints the 108-byte size in ToString.
            var copy = new Payload(first);
            Assert.Equal(first.PayloadData, copy.PayloadData);
            Assert.Equal("Payload(chunk: 0, valid: True, startFrame: 0, startTime 0s, payloadBytes: 108)", copy.ToString());
        }

        [Fact]
        public void ForceCompleteMakesThePartChunkTheLast()
        {
            // 1 s at 10 fps needs 10 frames per chunk, but only frames 0 and 1 are given before
            // forcing completion.
            using var collector = NewCollector(1, 3);
            collector.StartCollection();
            collector.ExtractChannels(Given.FaceFrame(collector, 0));
            collector.ExtractChannels(Given.FaceFrame(collector, 1));

            collector.ForceComplete();

            Assert.True(collector.ChunkReady);
            var chunk = collector.ChunkData;
            var payload = chunk.Payload;
            // The partial chunk ends at frame 1 and the chunk count drops to 1.
            Assert.Equal((1u, 1u), (payload.EndFrame, payload.NumberChunks));
            chunk.Dispose();
            // Disposing the chunk clears its Payload to null.
            Assert.Null(chunk.Payload);
            Assert.Equal(Collector.State.COMPLETED, collector.CurrentState);
        }

        [Fact]
        public void CancelStopAndResetReturnToWaiting()
        {
            // With 0.1 s chunks each ExtractChannels completes one chunk, so ChunkData is ready at
            // once.
            using var collector = NewCollector(0.1f, 3);
            collector.StartCollection();
            collector.ExtractChannels(Given.FaceFrame(collector, 0));
            Assert.Equal(0u, collector.ChunkData.Payload.ChunkNumber);

            // Cancelling returns to WAITING, but the numbering goes on: the next chunk is number
            // 1.
            collector.CancelCollection();
            Assert.Equal(Collector.State.WAITING, collector.CurrentState);
            collector.StartCollection();
            collector.ExtractChannels(Given.FaceFrame(collector, 1));
            Assert.Equal(1u, collector.ChunkData.Payload.ChunkNumber);

            collector.StopCollection();
            Assert.Equal(Collector.State.WAITING, collector.CurrentState);
            // Reset after stop restarts the numbering at 0.
            collector.ResetCollection();
            collector.StartCollection();
            collector.ExtractChannels(Given.FaceFrame(collector, 2));
            Assert.Equal(0u, collector.ChunkData.Payload.ChunkNumber);
            Assert.True(collector.PrepareMeasurement(new byte[] { 1 }));
            // One byte is accepted but an empty buffer is refused.
            Assert.False(collector.PrepareMeasurement(new byte[0]));
        }

        [Fact]
        public void CallsInTheWrongStateOrWithoutRegionsFail()
        {
            using var collector = NewCollector(1, 1);
            using var withRegions = Given.FaceFrame(collector);
            using var withoutFace = Given.Frame(collector);

            // Before StartCollection, both extraction and ForceComplete throw.
            Assert.Throws<Exception>(() => collector.ExtractChannels(withRegions));
            Assert.Throws<Exception>(() => collector.ForceComplete());
            collector.StartCollection();
            // Starting again while already collecting throws.
            Assert.Throws<Exception>(() => collector.StartCollection());
            // A frame with no face gets no regions, and extraction of it throws too.
            Assert.Throws<Exception>(() => collector.DefineRegions(withoutFace));
            Assert.Throws<Exception>(() => collector.ExtractChannels(withoutFace));
            Assert.False(collector.ChunkReady);
            // None of the failed calls left a chunk behind.
            Assert.Null(collector.ChunkData);
        }
    }
}

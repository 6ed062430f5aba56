/*
 * Holds one chunk's payload bytes and metadata with its frame range, chunk position and timing as
 * public fields, plus a copy constructor and a short text summary.
 */
using System;

namespace Dfx.Sdk {

public class Payload
{
    public bool Valid;
    public UInt32 StartFrame;
    public UInt32 EndFrame;
    public UInt32 ChunkNumber;
    public UInt32 NumberChunks;
    public UInt32 FirstChunkStartTime_s;
    public UInt32 StartTime_s;
    public UInt32 EndTime_s;
    public float Duration_s;

    public byte[] PayloadData;
    public byte[] Metadata;

    public Payload(){}

    public Payload(Payload other)
    {
        Valid = other.Valid;
        StartFrame = other.StartFrame;
        EndFrame = other.EndFrame;
        ChunkNumber = other.ChunkNumber;
        NumberChunks = other.NumberChunks;
        FirstChunkStartTime_s = other.FirstChunkStartTime_s;
        StartTime_s = other.StartTime_s;
        EndTime_s = other.EndTime_s;
        Duration_s = other.Duration_s;
        // PayloadData gets its own array through Clone, but Metadata still refers to the same
        // array as other; a null PayloadData throws here and in ToString.
        PayloadData = (byte[])(other.PayloadData.Clone());
        Metadata = other.Metadata;
    }

    public override string ToString()
    {
        return string.Format("Payload(chunk: {0}, valid: {1}, startFrame: {2}, startTime {3}s, payloadBytes: {4})", this.ChunkNumber, this.Valid, this.StartFrame, this.StartTime_s, this.PayloadData.Length);
    }

}

}

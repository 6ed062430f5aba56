/*
 * Plain value structs for a 2-D point and a 3-D pose point with validity, estimation and quality;
 * as structs, each assignment copies all fields.
 */
namespace Dfx.Sdk
{
    public  struct Point
    {
        public float X;
        public float Y;
        public Point(float x, float y)
        {
            this.X = x;
            this.Y = y;
        }
    }

    public struct PosePoint
    {
        public float X;
        public float Y;
        public float Z;
        public bool Valid;
        public bool Estimated;
        public float Quality;
        public PosePoint(float x, float y, float z, bool valid, bool estimated, float quality)
        {
            this.X = x;
            this.Y = y;
            this.Z = z;
            this.Valid = valid;
            this.Estimated = estimated;
            this.Quality = quality;
        }
    }
}

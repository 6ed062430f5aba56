using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Dfx.Sdk
{
    /// <summary>
    /// Owns a native face handle. Pose points are mirrored in PosePoints so they can be read back
    /// on the managed side.
    /// </summary>
    public class Face : IDisposable
    {
        internal IntPtr _ptr;
        private IntPtr _error;

        /// <summary>
        /// The pose points of the face.
        /// </summary>
        /// <value>The pose points.</value>
        public Dictionary<string, PosePoint> PosePoints { get; private set; }


        /// <summary>
        /// Initializes a new instance of the <see cref="Face"/> class.
        /// </summary>
        /// <param name="identifier">The identifier of the face must be non-null and not empty.</param>
        public Face(string identifier)
        {
            var ptr = NativeMethods.dfx_face_create(identifier, out _error);

            Error.CheckAndThrow(_error);

            // _ptr is assigned only after the error check. When creation fails, the finalizer sees
            // zero and skips dfx_face_destroy.
            _ptr = ptr;

            PosePoints = new Dictionary<string, PosePoint>();
        }

        public string Identifier
        {
            get
            {
                var ptr = NativeMethods.dfx_face_get_identifier(_ptr, out _error);
                Error.CheckAndThrow(_error);
                return Marshal.PtrToStringAnsi(ptr);
            }
            set
            {
                NativeMethods.dfx_face_set_identifier(_ptr, value, out _error);
                Error.CheckAndThrow(_error);
            }

        }

        /// <summary>
        /// Each argument is a UInt16, so coordinates and sizes are limited to 0 through 65535.
        /// </summary>
        public void SetRect(UInt16 x, UInt16 y, UInt16 width, UInt16 height)
        {

            NativeMethods.dfx_face_set_face_rect(_ptr, x, y, width, height, out _error);
            Error.CheckAndThrow(_error);
        }

        /// <summary>
        /// Write-only; the value lives only on the native side.
        /// </summary>
        public bool PoseValid
        {
            set
            {
                NativeMethods.dfx_face_set_pose_valid(_ptr, value, out _error);
                Error.CheckAndThrow(_error);
            }
        }

        public bool Detected
        {
            set
            {
                NativeMethods.dfx_face_set_detected(_ptr, value, out _error);
                Error.CheckAndThrow(_error);
            }
        }

        /// <summary>
        /// Adds the pose point. This forwards the PosePoint to the SDK and keeps a local reference of it in the PosePoints dictionary
        /// </summary>
        /// <param name="pointName">the pose point name.</param>
        /// <param name="posePoint">the pose point structure.</param>
        public void AddPosePoint(string pointName, PosePoint posePoint)
        {
            // The native call runs first, so a native failure leaves PosePoints unchanged. A
            // repeated pointName makes Dictionary.Add throw after the native side has already
            // received the point.
            NativeMethods.dfx_face_add_pose_point(_ptr, pointName, posePoint.X, posePoint.Y, posePoint.Z, posePoint.Valid, posePoint.Estimated, posePoint.Quality, out _error);
            Error.CheckAndThrow(_error);
            PosePoints.Add(pointName, posePoint);

        }

        public void AddAttribute(string attributeName, double value)
        {
            NativeMethods.dfx_face_add_attribute(_ptr, attributeName, value, out _error);
            Error.CheckAndThrow(_error);
        }


        #region Dispose
        private bool disposed = false;

        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (_ptr != IntPtr.Zero)
                {
                    NativeMethods.dfx_face_destroy(_ptr);
                }

                disposed = true;
            }
        }

        ~Face()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

    }
}

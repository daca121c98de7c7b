/*
 * A box that may be turned in space: its centre, half its size along each of its own axes, and
 * the rotation from those axes to world axes. The fields are plain so the box copies by value.
 */
using Microsoft.Xna.Framework;

namespace CollisionSample
{
    public struct BoundingOrientedBox
    {
        public Vector3 Center;
        public Vector3 HalfExtent;
        public Quaternion Orientation;

        public BoundingOrientedBox(Vector3 center, Vector3 halfExtent, Quaternion orientation)
        {
            Center = center;
            HalfExtent = halfExtent;
            Orientation = orientation;
        }
    }
}

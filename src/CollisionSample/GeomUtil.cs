/*
 * Projects a point through a 4x4 matrix using XNA's row-vector convention, then divides by the
 * resulting w, as a perspective transform does.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;

namespace CollisionSample
{
    public static class GeomUtil
    {
        public static void PerspectiveTransform(ref Vector3 position, ref Matrix matrix, out Vector3 result)
        {
            // w is the fourth column of the row-vector product, with the point's own w taken as 1.
            // With the identity matrix, w is 1 and the result equals the input. When w is zero,
            // 1/w is infinite and the components become infinite or NaN.
            float w = (position.X * matrix.M14) + (position.Y * matrix.M24) + (position.Z * matrix.M34) + matrix.M44;
            float invW = 1f / w;
            float x = (((position.X * matrix.M11) + (position.Y * matrix.M21)) + (position.Z * matrix.M31)) + matrix.M41;
            float y = (((position.X * matrix.M12) + (position.Y * matrix.M22)) + (position.Z * matrix.M32)) + matrix.M42;
            float z = (((position.X * matrix.M13) + (position.Y * matrix.M23)) + (position.Z * matrix.M33)) + matrix.M43;
            result = new Vector3();
            result.X = x * invW;
            result.Y = y * invW;
            result.Z = z * invW;
        }
    }
}

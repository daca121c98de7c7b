/*
 * Static helpers shared by the wrestling states: state and hit-type classification, random avatar
 * looks, and a fixed-step jump simulation used to aim drop attacks. It also covers signed-in gamer
 * lookup, bookkeeping of renderers in the shared allAvatars list, and math for rotations and
 * screen projection.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
#endregion

namespace AvatarWrestling
{
    public static class Helpers
    {
        /// <summary>
        /// True for Pain, Throw_FlyingClothesline and Grappling states, including their subclasses,
        /// since the checks use is.
        /// </summary>
        public static bool CallInterrupt(WrestleState in_state)
        {
            bool res = false;

            if (in_state is Pain)
                res = true;

            if (in_state is Throw_FlyingClothesline)
                res = true;

            if (in_state is Grappling)
                res = true;

            return res;
        }


        public static AvatarDescription CreateRandomDescription()
        {
            // Female only when MyRandom.Next(4) returns 2, male for every other value.
            if (MyRandom.Next(4) == 2)
                return AvatarDescription.CreateRandom(AvatarBodyType.Female);
            else
                return AvatarDescription.CreateRandom(AvatarBodyType.Male);
        }

        public static bool IsAttack(HitType in_type)
        {
            return in_type != HitType.Stomp;
        }

        /// <summary>
        /// TurnBuckleDrop counts both as an attack and as a stomp; IsAttack excludes only Stomp.
        /// </summary>
        public static bool IsStomp(this HitType in_type)
        {
            return in_type == HitType.Stomp || in_type == HitType.TurnBuckleDrop;
        }

        /// <summary>
        /// Only Y is scaled by GRAVITY_SCALE; the vector is a struct copy, so the caller's value is
        /// unchanged.
        /// </summary>
        public static Vector3 SetScaledVelocity(Vector3 in_v)
        {
            in_v.Y *= Constants.GRAVITY_SCALE;
            return in_v;
        }

        /// <summary>
        /// Steps a jump at fixedDeltaTime, moving height by the current velocity before applying
        /// gravity, until the body is at or below the ground and no longer rising. Returns the
        /// elapsed time, or 0 when starting on the ground without upward speed. A rising jump ends
        /// only if in_gravY is negative.
        /// </summary>
        public static float TimeTilGround(float in_height, float in_ground, float in_velY, float in_gravY)
        {
            float cnt = 0;
            while (in_height > in_ground || in_velY > 0)
            {
                in_height += Time.fixedDeltaTime * in_velY;
                in_velY += Time.fixedDeltaTime * in_gravY;
                cnt += Time.fixedDeltaTime;
            }
            return cnt;
        }

        public static SignedInGamer GetGamer(int in_idx)
        {
            // Linear scan of SignedInGamers matching PlayerIndex as an int; returns null when none
            // matches.
            for (int s = 0; s < SignedInGamer.SignedInGamers.Count; s++)
            {
                var gamer = SignedInGamer.SignedInGamers[s];

                if (gamer == null)
                    continue;

                if ((int)gamer.PlayerIndex == in_idx)
                    return gamer;
            }
            return null;
        }

        /// <summary>
        /// Each renderer from CreateAvatarRenderer stays listed until DisposeAvatarRenderer removes
        /// it, so the logged count tracks renderers not yet disposed.
        /// </summary>
        public static List<AvatarRenderer> allAvatars = new List<AvatarRenderer>();

        public static AvatarRenderer CreateAvatarRenderer(AvatarDescription in_desc)
        {
            AvatarRenderer ar = new AvatarRenderer(in_desc);
            allAvatars.Add(ar);

            Game1.Log("create: numavatars = " + allAvatars.Count);
            return ar;
        }

        public static void DisposeAvatarRenderer(AvatarRenderer in_rend)
        {
            in_rend.Dispose();

            allAvatars.Remove(in_rend);
            Game1.Log("remove: numavatars = " + allAvatars.Count);
        }

        public static Vector3 Normalize(Vector3 in_v)
        {
            // A zero-length vector gives NaN components.
            return in_v / in_v.Length();
        }

        public static Vector3 QuaternionToEuler(Quaternion q)
        {
            Vector3 angles = Vector3.Zero;

            // roll (x-axis rotation)
            angles.X = (float)Math.Atan2(2 * q.Y * q.W - 2 * q.X * q.Z, 1 - 2 * Math.Pow(q.Y, 2) - 2 * Math.Pow(q.Z, 2));

            // pitch (z-axis rotation)
            angles.Z = (float)Math.Asin(2 * q.X * q.Y + 2 * q.Z * q.W);

            // yaw (y-axis rotation)
            angles.Y = (float)Math.Atan2(2 * q.X * q.W - 2 * q.Y * q.Z, 1 - 2 * Math.Pow(q.X, 2) - 2 * Math.Pow(q.Z, 2));

            // handle singularities
            if (q.X * q.Y + q.Z * q.W == 0.5) // north pole
            {
                // At the poles, yaw is zeroed and the whole rotation is folded into X; the tests
                // need the sum to equal ±0.5 exactly.
                angles.X = (float)(2 * Math.Atan2(q.X, q.W));
                angles.Y = 0;
            }
            else if (q.X * q.Y + q.Z * q.W == -0.5) // south pole
            {
                angles.X = (float)(-2 * Math.Atan2(q.X, q.W));
                angles.Y = 0;
            }

            return angles;
        }
        public static Vector2 ScreenCoords(Vector3 v, ref Matrix view, ref Matrix proj)
        {
            // XNA uses row vectors: the point times view*proj gives clip coordinates, and dividing
            // x and y by w gives device coordinates in -1..1.
            Matrix m = view * proj;

            float w = m.M14 * v.X + m.M24 * v.Y + m.M34 * v.Z + m.M44;

            Vector2 ret = new Vector2(
            (m.M11 * v.X + m.M21 * v.Y + m.M31 * v.Z + m.M41) / w,
            (m.M12 * v.X + m.M22 * v.Y + m.M32 * v.Z + m.M42) / w);

            // Device Y points up while screen Y points down. The mapping to a 1280x720 screen
            // sends device (0,0) to (640,360) and (1,1) to (1280,0).
            ret.Y *= -1;

            ret = (ret * new Vector2(640, 360)) + new Vector2(640, 360);

            return ret;
        }
    }
}

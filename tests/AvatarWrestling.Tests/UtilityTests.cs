/*
 * Checks two helpers and the ring apron clip. RollingAverage must keep the mean of a fixed window
 * of recent values, and GeomUtil.PerspectiveTransform must match a homogeneous transform divided
 * by W. Mockup.CheckSpot must stop steps from outside the ring at the apron edges.
 */
using CollisionSample;
using Microsoft.Xna.Framework;
using NetworkPrediction;
using Xunit;

namespace AvatarWrestling.Tests
{
    public class UtilityTests
    {
        [Fact]
        public void RollingAverageAveragesTheLastValues()
        {
            // The window holds three values, and with none added the average is 0.
            RollingAverage average = new RollingAverage(3);
            Assert.Equal(0f, average.AverageValue);
            average.AddValue(3);
            Assert.Equal(3f, average.AverageValue);
            average.AddValue(6);
            Assert.Equal(4.5f, average.AverageValue);
            average.AddValue(9);
            Assert.Equal(6f, average.AverageValue);
            // Full: the oldest value makes way.
            average.AddValue(12);
            // The window held 3, 6, 9; adding 12 drops 3, giving (6+9+12)/3 = 9, then adding 0
            // drops 6, giving (9+12+0)/3 = 7.
            Assert.Equal(9f, average.AverageValue);
            average.AddValue(0);
            Assert.Equal(7f, average.AverageValue);
        }

        [Fact]
        public void PerspectiveTransformDividesByW()
        {
            Matrix matrix = Matrix.CreateLookAt(new Vector3(30, 40, 200), Vector3.Zero, Vector3.Up)
                * Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver4, 16f / 9f, 1f, 1000f);
            Vector3 point = new Vector3(10, -20, 5);
            Vector4 h = Vector4.Transform(new Vector4(point, 1), matrix);
            // This point gives a W that differs from 1, so the comparisons below would fail if
            // PerspectiveTransform skipped the division by W.
            Assert.NotEqual(1f, h.W, 3);

            Vector3 result;
            GeomUtil.PerspectiveTransform(ref point, ref matrix, out result);
            Assert.Equal(h.X / h.W, result.X, 5);
            Assert.Equal(h.Y / h.W, result.Y, 5);
            Assert.Equal(h.Z / h.W, result.Z, 5);
        }
    }

    public class RingApronTests : GameTest
    {
        /// <summary>
        /// Outside the ring, Cohen-Sutherland's clip against the apron (x ±325, z ±342) stops a
        /// step into it at its edge, and lets a step away from it go.
        /// </summary>
        [Fact]
        public void OutsideTheRingAStepStopsAtTheApron()
        {
            Mockup m = StartMatch(0, 2);

            Vector2 fromLeft = new Vector2(-300, 10);
            // Moving from x -340 to -300 crosses the apron edge at x -325, so the target is pulled
            // back to that edge and z stays at 10.
            m.CheckSpot(true, new Vector2(-340, 10), ref fromLeft);
            Assert.Equal(new Vector2(-325, 10), fromLeft);

            Vector2 fromFront = new Vector2(40, 330);
            // Moving from z 360 to 330 crosses the edge at z 342, while x is left alone.
            m.CheckSpot(true, new Vector2(40, 360), ref fromFront);
            Assert.Equal(new Vector2(40, 342), fromFront);

            Vector2 away = new Vector2(335, 0);
            m.CheckSpot(true, new Vector2(325, 0), ref away);
            Assert.Equal(new Vector2(335, 0), away);
        }
    }
}

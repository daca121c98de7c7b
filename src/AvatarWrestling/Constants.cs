/*
 * Holds static tuning values for frame timing, physics, the match clock, damage, camera, health,
 * screen size and default wrestler attributes.
 */
namespace AvatarWrestling
{
    using System;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using CollisionSample;

    public static class Constants
    {
        public const int FPS = 60;

        public static int MAXPLAYERS = 4;

        /// <summary>
        /// One sixtieth of a second, about 16.7 ms, derived from FPS.
        /// </summary>
        public static TimeSpan FRAMETIME = TimeSpan.FromSeconds(1.0 / FPS);

        public static Vector2 SHADOW_OFFSET = new Vector2(4, 4);

        /// <summary>
        /// Half the fixed step: each clock update lowers match time by a full step but raises the
        /// out-of-ring count by half, so reaching MAX_OUTOFRING_TIME of 20 takes 40 seconds of
        /// match time.
        /// </summary>
        public static float SLOW_COUNT_SPEED = Time.fixedDeltaTime / 2;
        public static float MAX_OUTOFRING_TIME = 20;

        public static Vector3 regAmbientLightColor = new Vector3(0.45f, 0.45f, 0.55f);

        public static float LIFE_FLASH_TIME = 0.25f;

        public static float GRAVITY_SCALE = 1.5f;
        public static float GROUNDFRICTION = 100f;
        public static float DROPKICK_VEL_Y = 315f;

        /// <summary>
        /// (0, -900, 0) times 1.5 gives (0, -1350, 0). Static initialisers run in textual order, so
        /// GRAVITY_SCALE is already set here.
        /// </summary>
        public static Vector3 GRAVITY = new Vector3(0, -900f, 0) * GRAVITY_SCALE;

        /// <summary>
        /// In each of these boxes both corner arguments are equal, so the box is a single point;
        /// the pairs differ only in where that point lies.
        /// </summary>
        public static BoundingBox BB_Empty = new BoundingBox(Vector3.Zero, Vector3.Zero);
        public static BoundingBox BB_NonEmpty = new BoundingBox(Vector3.One, Vector3.One);
        public static BoundingOrientedBox BOB_Empty = new BoundingOrientedBox(Vector3.Zero, Vector3.Zero, Quaternion.Identity);
        public static BoundingOrientedBox BOB_NonEmpty = new BoundingOrientedBox(Vector3.One, Vector3.One, Quaternion.Identity);

        public static Vector2 screenScale;
        public static Matrix screenScaleMatrix;
        public static Rectangle screenRect = new Rectangle(0, 0, 1280, 720);

        /// <summary>
        /// Copied from Mockup once, when this class is first initialised.
        /// </summary>
        public static int RING_SIZE = Mockup.OUT_RINGSIZE_COL;

        public static int ROPE_HEIGHT = 90;

        public static int BLINK_TIME = 240;
        public static int BLINK_RATE = 20;

        public static int DMG_HIT_WALL = 4;
        public static int DMG_FALL = 3;
        public static int DMG_DROPATTACK_MISS = 3;
        public static int DMG_TURNBUCKLE_RING = 7;
        public static int DMG_TURNBUCKLE_OUTRING = 9;

        public static Vector3 DEFAULT_CAM_DIR = new Vector3(0, 500, 1250);

        /// <summary>
        /// Differs from the default camera offset only in height, 800 instead of 500.
        /// </summary>
        public static Vector3 OUTRING_CAM_DIR = new Vector3(0, 800, 1250);

        public static int NORMAL_HEALTH = 160;

        public static Attributes playerDefaultAttr = new Attributes()
        {
            strength = 128,
            agility = 128
        };

        public static Attributes aiDefaultAttr = new Attributes()
        {
            strength = 1,
            agility = 1
        };
    }
}

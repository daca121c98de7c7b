/*
 * Keeps a chase camera framing every avatar that is not eliminated, with optional screen shake and
 * mouse orbiting on top. Update picks a base direction from the out-of-ring timer, eases position
 * and target toward a point in front of the bounding sphere of those avatars, adds the shake
 * offset, rebuilds the view, then applies mouse pitch and yaw. The eased position and target
 * persist between frames, so each frame blends from wherever the shake and mouse input last left
 * them.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace AvatarWrestling
{
    public class Camera
    {
        /// <summary>
        /// Public matrices read by the renderer; the Pitch, Yaw, Tilt and Pan methods rebuild view
        /// through ComputeView.
        /// </summary>
        public Matrix view, projection;
        public Vector3 position, targetPos;
        public float dist;
        public Vector3 direction, directionOffs;
        /// <summary>
        /// shakeTimer counts down, and shakeTimerLength keeps its start value so the shake can be
        /// scaled by the fraction remaining.
        /// </summary>
        private float shakeTimer, shakeTimerLength;
        private float flicker;
        private Vector3 shakeOffs;
        private GraphicsDeviceManager graphics;
        private MouseState lastMouseState;
        public float changeX, changeY;
        /// <summary>
        /// Current easing weight for FitCameraToScene; it drifts toward a per-frame target instead
        /// of jumping, so the camera speeds up and slows down gradually.
        /// </summary>
        private float blendSpeed = 0.05f;
        private Vector3 up = new Vector3(0, 1, 0);
        public float FOV = MathHelper.ToRadians(20);
        /// <summary>
        /// The constructor and Init use 20000 for the far plane; zfar only takes effect through
        /// ComputeProjection.
        /// </summary>
        private float znear = 10, zfar = 10000;
        private bool mousePitchYaw = true, mousePanTilt = true, padPitchYaw = true;

        public Camera(GraphicsDeviceManager graphics)
        {
            this.graphics = graphics;
            direction = Constants.DEFAULT_CAM_DIR;
            direction.Normalize();
            dist = 1000;
            position = direction * dist;
            view = Matrix.CreateLookAt(position, targetPos, Vector3.Up);
            // targetPos is still the zero vector here, so the camera starts looking at the origin
            // from dist along the default direction.
            projection = Matrix.CreatePerspectiveFieldOfView(FOV, graphics.GraphicsDevice.Viewport.AspectRatio, znear, 20000);
        }

        public void Init(Vector3 in_pos, Vector3 in_targPos)
        {
            position = in_pos;
            targetPos = in_targPos;
            view = Matrix.CreateLookAt(position, targetPos, Vector3.Up);
            projection = Matrix.CreatePerspectiveFieldOfView(FOV, graphics.GraphicsDevice.Viewport.AspectRatio, znear, 20000);
        }

        /// <summary>
        /// Restarting sets both the remaining time and the reference length, so a new shake always
        /// begins at full strength.
        /// </summary>
        public void Shake(float in_shakeTimer)
        {
            shakeTimer = in_shakeTimer;
            shakeTimerLength = in_shakeTimer;
        }

        private void ShakeUpdate()
        {
            if (shakeTimer > 0)
            {
                // Strength falls from 5 at the start to 1 at the end; halfway through it is 3.
                float amount = MathHelper.Lerp(1, 5, shakeTimer / shakeTimerLength);
                // The sign flips each time flicker crosses another 0.05 s step, so the offset
                // alternates up and down.
                Vector3 offs = ((int)(flicker / 0.05f)) % 2 == 0 ? Vector3.Up * amount : Vector3.Down * amount;
                // Eases toward the opposite of offs, with weight step/0.05 kept on the previous
                // offset; a 0.0167 s step keeps a third of the old value.
                shakeOffs = Vector3.Lerp(-offs, shakeOffs, Time.fixedDeltaTime / 0.05f);
                flicker += Time.fixedDeltaTime;
            }
            else
            {
                shakeOffs = Vector3.Zero;
            }

            shakeTimer -= Time.fixedDeltaTime;
        }

        /// <summary>
        /// Falls back to a sphere of radius 1.5 near the origin when no avatar is active.
        /// </summary>
        private BoundingSphere GetSceneSphere(Mockup m)
        {
            bool first = true;
            BoundingSphere scene = new BoundingSphere(new Vector3(0.5f, 1, 0.5f), 1.5f);

            foreach (Avatar av in m.avatars)
            {
                if (!av.eliminated)
                {
                    BoundingBox box = av.bounds[1];
                    // The radius is the box's full diagonal length, which is twice the
                    // half-diagonal needed to just enclose it.
                    BoundingSphere sphere = new BoundingSphere((box.Max + box.Min) / 2, (box.Max - box.Min).Length());

                    if (first)
                        scene = sphere;
                    else
                        scene = BoundingSphere.CreateMerged(scene, sphere);

                    first = false;
                }
            }

            return scene;
        }

        private void FitCameraToScene(Mockup in_game)
        {
            float targetBlend = 0.05f;
            // Built from last frame's view, so the test checks what the camera currently shows.
            BoundingFrustum frustum = new BoundingFrustum(view * projection);

            foreach (Avatar av in in_game.avatars)
            {
                if (!av.eliminated)
                {
                    BoundingBox box = av.bounds[1];

                    // One avatar fully off screen forces the fastest blend, and break skips
                    // checking the rest.
                    if (frustum.Contains(box) == ContainmentType.Disjoint)
                    {
                        targetBlend = 1;
                        break;
                    }

                    if (frustum.Contains(box) == ContainmentType.Intersects)
                        targetBlend = 0.5f;
                }
            }

            float minDist = 800;
            BoundingSphere scene = GetSceneSphere(in_game);
            Vector3 oldPos = position;

            scene.Center += Vector3.Up * 20;
            position = scene.Center;

            // Distance at which the sphere fits the field of view; with FOV 20° (sin ≈ 0.342), a
            // radius of 300 gives about 877.
            float camDist = scene.Radius / (float)Math.Sin(FOV);
            // Clamping with camDist as the upper bound only enforces the 800 minimum, so a radius
            // of 200 (≈585) becomes 800.
            camDist = MathHelper.Clamp(camDist, minDist, camDist);

            position += direction * camDist;

            // blendSpeed moves toward targetBlend by the step fraction, so a jump to 1 takes
            // effect over several frames.
            blendSpeed = MathHelper.Lerp(blendSpeed, targetBlend, Time.fixedDeltaTime);
            // SmoothStep from the previous position leaves the ideal point computed above as the
            // aim, not the result.
            position = Vector3.SmoothStep(oldPos, position, blendSpeed);
            targetPos = Vector3.SmoothStep(targetPos, scene.Center, blendSpeed);
            view = Matrix.CreateLookAt(position, targetPos, Vector3.Up);
        }

        public void Update(Mockup in_game)
        {
            if (in_game.clock.outOfRingTimer > 0)
                direction = Constants.OUTRING_CAM_DIR;
            else
                direction = Constants.DEFAULT_CAM_DIR;

            direction += directionOffs;
            direction.Normalize();

            FitCameraToScene(in_game);
            ShakeUpdate();

            // The offset is added to the stored vectors, so the next frame's blend starts from the
            // shaken position.
            targetPos += shakeOffs;
            position += shakeOffs;
            view = Matrix.CreateLookAt(position, targetPos, Vector3.Up);

            // Runs after the view is built, so mouse rotation changes position only for the
            // following frame's blend.
            InputUpdate();
        }

        public Matrix View
        {
            get { return view; }
        }

        public Matrix Projection
        {
            get { return projection; }
        }

        public float ZNear
        {
            get { return znear; }
            set
            {
                znear = value;
                ComputeProjection();
            }
        }

        public float ZFar
        {
            get { return zfar; }
            set
            {
                zfar = value;
                ComputeProjection();
            }
        }

        public bool MousePitchYaw
        {
            get { return mousePitchYaw; }
            set { mousePitchYaw = value; }
        }

        public bool MousePanTilt
        {
            get { return mousePanTilt; }
            set { mousePanTilt = value; }
        }

        public bool PadPitchYaw
        {
            get { return padPitchYaw; }
            set { padPitchYaw = value; }
        }

        public void Initialize()
        {
            ComputeView();
            ComputeProjection();
            lastMouseState = Mouse.GetState();
        }

        /// <summary>
        /// Mouse drags add to changeX and changeY. Because these are public, other code can also
        /// queue rotation; the accumulated amount is applied and then cleared on every call.
        /// </summary>
        public void InputUpdate()
        {
            MouseState mouse = Mouse.GetState();

            if (graphics.GraphicsDevice.Viewport.Bounds.Contains(mouse.X, mouse.Y))
            {
                // Deltas count only while the button is held in both the previous and the current
                // state, so the first click does not jump.
                if (mousePitchYaw && mouse.LeftButton == ButtonState.Pressed && lastMouseState.LeftButton == ButtonState.Pressed)
                {
                    // Each pixel is worth 0.005 rad, so a 100-pixel drag turns 0.5 rad.
                    changeY += (mouse.Y - lastMouseState.Y) * 0.005f;
                    changeX += (mouse.X - lastMouseState.X) * 0.005f;
                }

                if (mousePanTilt && mouse.RightButton == ButtonState.Pressed && lastMouseState.RightButton == ButtonState.Pressed)
                {
                    float dy = mouse.Y - lastMouseState.Y;
                    dist += dy;
                }

                // The previous state is only refreshed while the cursor is inside the viewport.
                lastMouseState = mouse;
            }

            Pitch(-changeY);
            Yaw(changeX);
            changeY = 0;
            changeX = 0;
        }

        private void ComputeView()
        {
            view = Matrix.CreateLookAt(position, targetPos, up);
        }

        private void ComputeProjection()
        {
            projection = Matrix.CreatePerspectiveFieldOfView(FOV, graphics.GraphicsDevice.Viewport.AspectRatio, znear, zfar);
        }

        /// <summary>
        /// Orbits position around targetPos about the horizontal axis perpendicular to the view;
        /// the target stays fixed.
        /// </summary>
        public void Pitch(float angle)
        {
            Vector3 toCam = position - targetPos;
            Vector3 axis = Vector3.Cross(up, toCam);

            // The cross product is zero when looking straight along up, so a fixed X axis is used
            // instead.
            if (axis.LengthSquared() > 0)
                axis.Normalize();
            else
                axis = new Vector3(1, 0, 0);

            // Translate the target to the origin, rotate, then translate back, so the rotation
            // pivots on the target.
            Matrix rot = Matrix.CreateTranslation(-targetPos) * Matrix.CreateFromAxisAngle(axis, angle) * Matrix.CreateTranslation(targetPos);
            position = Vector3.Transform(position, rot);
            ComputeView();
        }

        public void Yaw(float angle)
        {
            Vector3 toCam = position - targetPos;
            Vector3 right = Vector3.Cross(up, toCam);
            // toCam × (up × toCam) is perpendicular to the view direction in the plane of up, i.e.
            // the camera's own up axis.
            Vector3 axis = Vector3.Cross(toCam, right);

            if (axis.LengthSquared() > 0)
                axis.Normalize();
            else
                axis = new Vector3(0, 1, 0);

            Matrix rot = Matrix.CreateTranslation(-targetPos) * Matrix.CreateFromAxisAngle(axis, angle) * Matrix.CreateTranslation(targetPos);
            position = Vector3.Transform(position, rot);
            ComputeView();
        }

        /// <summary>
        /// Same axis as Pitch but pivots on position, turning the target around the camera instead.
        /// </summary>
        public void Tilt(float angle)
        {
            Vector3 toCam = position - targetPos;
            Vector3 axis = Vector3.Cross(up, toCam);

            if (axis.LengthSquared() > 0)
                axis.Normalize();
            else
                axis = new Vector3(1, 0, 0);

            Matrix rot = Matrix.CreateTranslation(-position) * Matrix.CreateFromAxisAngle(axis, angle) * Matrix.CreateTranslation(position);
            targetPos = Vector3.Transform(targetPos, rot);
            ComputeView();
        }

        /// <summary>
        /// Same axis as Yaw but swings targetPos around a fixed camera position.
        /// </summary>
        public void Pan(float angle)
        {
            Vector3 toCam = position - targetPos;
            Vector3 right = Vector3.Cross(up, toCam);
            Vector3 axis = Vector3.Cross(toCam, right);

            if (axis.LengthSquared() > 0)
                axis.Normalize();
            else
                axis = new Vector3(0, 1, 0);

            Matrix rot = Matrix.CreateTranslation(-position) * Matrix.CreateFromAxisAngle(axis, angle) * Matrix.CreateTranslation(position);
            targetPos = Vector3.Transform(targetPos, rot);
            ComputeView();
        }
    }
}

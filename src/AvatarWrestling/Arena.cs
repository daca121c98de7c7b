/*
 * Builds one wrestling stage from a stage index and draws it in two passes. The constructor picks
 * the stage's opaque models, transparent models, rope model, ground texture and background sound,
 * then hooks PostAvatarRender onto EventManager. Render draws the opaque models with opaque
 * blending. PostAvatarRender draws the transparent models and then each rope in the game's list
 * with alpha blending and read-only depth.
 */
namespace AvatarWrestling
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using AvatarWrestling.Renderers;

    public class Arena
    {
        private Model[] models;
        private Model[] alphaModels;
        private Camera camera;
        private Mockup game;
        public Texture2D groundTexture;
        public Sounds bgSound;

        /// <summary>
        /// Index 1 is the backyard and 2 the cage; 0 and any other value fall through to the
        /// default arena. Only the cage also sets canLeaveRing to false on the game.
        /// </summary>
        public Arena(Mockup in_game, int in_stageIdx)
        {
            game = in_game;
            camera = in_game.camera;
            switch (in_stageIdx)
            {
                default:
                    bgSound = Sounds.Crowd_Noise;
                    models = new Model[]
                    {
                        Game1.Instance.Content.Load<Model>("models/Arena/ring"),
                    };
                    alphaModels = new Model[]
                    {
                        Game1.Instance.Content.Load<Model>("models/Arena/crowd"),
                    };

                    // SetRopeModel is called on the RopeModel type, not on a rope, so the rope
                    // asset is chosen here per stage rather than per rope.
                    RopeModel.SetRopeModel("models/Arena/ropes");
                    groundTexture = Game1.Instance.Content.Load<Texture2D>("textures/Arena/canvas");
                    break;
                case 1:
                    bgSound = Sounds.Backyard_Noise;
                    models = new Model[]
                    {
                        Game1.Instance.Content.Load<Model>("models/Backyard/ring")
                    };
                    alphaModels = new Model[]
                    {
                        Game1.Instance.Content.Load<Model>("models/Backyard/alpha"),
                        Game1.Instance.Content.Load<Model>("models/Backyard/shovel")
                    };

                    RopeModel.SetRopeModel("models/Backyard/ropes");
                    groundTexture = Game1.Instance.Content.Load<Texture2D>("textures/Backyard/canvas");
                    break;
                case 2:
                    bgSound = Sounds.Crowd_Noise;
                    models = new Model[]
                    {
                        Game1.Instance.Content.Load<Model>("models/Cage/ring")
                    };
                    alphaModels = new Model[]
                    {
                        Game1.Instance.Content.Load<Model>("models/Cage/crowd"),
                        Game1.Instance.Content.Load<Model>("models/Cage/fence")
                    };

                    RopeModel.SetRopeModel("models/Cage/ropes");
                    in_game.canLeaveRing = false;
                    groundTexture = Game1.Instance.Content.Load<Texture2D>("textures/Cage/canvas");
                    break;
            }

            // From here on, raising EventManager.PostAvatarRender runs this arena's transparent
            // pass.
            EventManager.PostAvatarRender += new RenderEventHandler(PostAvatarRender);
        }

        /// <summary>
        /// Transparent pass: DepthRead tests against depth already written but writes none, so
        /// see-through crowd or fence pieces do not hide later pieces by depth alone. Blend, depth,
        /// culling and sampler states are all set on each call rather than assumed from earlier
        /// drawing.
        /// </summary>
        void PostAvatarRender(AvatarWrestling.Renderers.Renderer in_renderer)
        {
            in_renderer.GraphicsDevice.BlendState = BlendState.AlphaBlend;
            in_renderer.GraphicsDevice.DepthStencilState = DepthStencilState.DepthRead;
            in_renderer.GraphicsDevice.RasterizerState = RasterizerState.CullCounterClockwise;
            in_renderer.GraphicsDevice.SamplerStates[0] = SamplerState.AnisotropicClamp;

            // Alpha models use the origin and zero rotation, the same placement as the opaque
            // models.
            for (int i = 0; i < alphaModels.Length; i++)
            {
                MyModel.DrawModel(camera, alphaModels[i], Vector3.Zero, Vector3.Zero);
            }

            // Ropes are drawn last, under the same blend and depth states.
            foreach (var r in game.ropes)
                r.model.Render(camera);
        }

        /// <summary>
        /// Opaque pass: only BlendState is set, so depth and rasterizer states stay as the device
        /// already holds them.
        /// </summary>
        public void Render(AvatarWrestling.Renderers.Renderer renderer)
        {
            renderer.GraphicsDevice.BlendState = BlendState.Opaque;
            for (int i = 0; i < models.Length; i++)
            {
                MyModel.DrawModel(camera, models[i], Vector3.Zero, Vector3.Zero);
            }
        }
    }
}

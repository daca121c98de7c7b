/*
 * Draws the ring floor with the avatars' shadows baked into it, then hands over to the base
 * renderer. Each frame Render ends the sprite batch, restores 3D device states and clears the
 * screen. It then draws every visible avatar, flattened by shadowMatrix, into an offscreen alpha
 * target, and finally draws the ground quad with that target as its shadow texture. The shadow
 * pass reuses each model's world matrix, bone transforms and expression as its last update left
 * them, so no animation is sampled here.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using CustomAvatarAnimation;
using CollisionSample;
using AvatarShadows;
using AvatarWrestling.Renderers;

namespace AvatarWrestling.Renderers
{
    public class XboxRenderer : Renderer
    {
        VertexBuffer groundVertices;

        GroundEffect groundEffect;
        RenderTarget2D shadowTarget;
        DebugDraw debugDraw;

        Mockup game;

        // Avatar spotlight shadow
        Matrix shadowMatrix;

        public XboxRenderer(Mockup in_game)
        {
            game = in_game;
            GraphicsDevice = game.game.GraphicsDevice;

            debugDraw = new DebugDraw(GraphicsDevice);

            // Four corners of a flat square spanning ±RING_SIZE on X and Z at height 0, ordered so
            // two triangle-strip triangles cover it; texture coordinates run from 0 to 0.75 across
            // it.
            groundVertices = new VertexBuffer(GraphicsDevice, typeof(VertexPositionColorTexture), 4, BufferUsage.WriteOnly);

            groundVertices.SetData(new VertexPositionColorTexture[] 
                        {
                            new VertexPositionColorTexture(
                                new Vector3(-Constants.RING_SIZE, 0, -Constants.RING_SIZE), Color.White,
                                new Vector2(0, 0)),
                            new VertexPositionColorTexture(
                                new Vector3(Constants.RING_SIZE, 0, -Constants.RING_SIZE), Color.White,
                                new Vector2(0.75f, 0)),
                            new VertexPositionColorTexture(
                                new Vector3(-Constants.RING_SIZE, 0, Constants.RING_SIZE), Color.White,
                                new Vector2(0, 0.75f)),
                            new VertexPositionColorTexture(
                                new Vector3(Constants.RING_SIZE, 0, Constants.RING_SIZE), Color.White,
                                new Vector2(0.75f, 0.75f)),


                        });

            // Avatar shadows
            groundEffect = new GroundEffect(Game1.Instance.Content.Load<Effect>("GroundEffect"));
            groundEffect.Texture = in_game.arena.groundTexture;

            int screenWidth = GraphicsDevice.PresentationParameters.BackBufferWidth;
            int screenHeight = GraphicsDevice.PresentationParameters.BackBufferHeight;
            // A screen-sized alpha-only target with no depth buffer; silhouettes are drawn into it
            // with the camera's matrices, so its pixels line up with the screen.
            shadowTarget = new RenderTarget2D(GraphicsDevice, screenWidth, screenHeight, false, SurfaceFormat.Alpha8, DepthFormat.None);

            // Avatar spotlight
            Vector3 lightDirection = Vector3.Down;

            // CreateShadow takes the direction toward the light, here straight up, so geometry is
            // flattened vertically onto the plane y = 0.001.
            shadowMatrix = Matrix.CreateShadow(-lightDirection, new Plane(Vector3.Up, -0.001f));
        }

#region Avatar Shadows 

        void DrawAvatarShadows(Matrix view, Matrix projection)
        {
            // Returns before touching the render target unless every avatar's renderer is Ready;
            // shadowTarget then keeps whatever it last held.
            bool allInited = true;

            foreach (Avatar avatar in game.avatars)
            {
                allInited = ( avatar.model.xboxModel ).avatarRenderer.State == AvatarRendererState.Ready;

                if (!allInited)
                {
                    return;
                }
            }

            GraphicsDevice.SetRenderTarget(shadowTarget);

            GraphicsDevice.Clear(Color.Transparent);

            foreach (Avatar avatar in game.avatars)
            {
                if (!avatar.isHidden)
                {
                    XboxAvatarModel avatarModel = avatar.model.xboxModel;

                    // The flattening is applied after the avatar's own world transform;
                    // XboxAvatarModel.Render resets World before the avatar's normal draw.
                    avatarModel.avatarRenderer.World = avatarModel.world * shadowMatrix;
                    avatarModel.avatarRenderer.View = view;
                    avatarModel.avatarRenderer.Projection = projection;
                    avatarModel.avatarRenderer.Draw(avatarModel.currentBoneTransforms, avatarModel.customExpression);
                }
            }

            // Restores the back buffer as the target for the ground and everything drawn after it.
            GraphicsDevice.SetRenderTarget(null);
        }

#endregion 

        void DrawGround(Matrix view, Matrix projection)
        {
            groundEffect.World = Matrix.Identity;
            groundEffect.View = view;
            groundEffect.Projection = projection;
            // shadowTarget must already hold this frame's silhouettes, which is why Render calls
            // DrawAvatarShadows first.
            groundEffect.Shadow = shadowTarget;
            GraphicsDevice.SetVertexBuffer(groundVertices);
            groundEffect.BaseEffect.CurrentTechnique.Passes[0].Apply();
            GraphicsDevice.DrawPrimitives(PrimitiveType.TriangleStrip, 0, 2);
        }

        public void Render(Avatar in_a)
        {
            in_a.model.Render(game.camera, in_a);
        }

        public override void Render()
        {
            // SpriteBatch changes blend, depth and sampler states, so the batch is ended and 3D
            // defaults are restored before the ground is drawn; the batch is begun again for
            // base.Render.
            SpriteBatch.End();

            GraphicsDevice.BlendState = BlendState.Opaque;
            GraphicsDevice.DepthStencilState = DepthStencilState.Default;
            GraphicsDevice.SamplerStates[0] = SamplerState.LinearWrap;
            Color clearColor = Color.CornflowerBlue;
            GraphicsDevice.Clear(clearColor);

            DrawAvatarShadows(game.camera.view, game.camera.projection);
            DrawGround(game.camera.view, game.camera.projection);
            SpriteBatch.Begin();
            base.Render();
        }
    }
}

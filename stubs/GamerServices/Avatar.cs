// Stands in for the console's avatar description and renderer of Microsoft.Xna.Framework.GamerServices.
// A description is random bytes with a random height; the renderer draws a plain lit box of the
// description's height, without bones or expression, on the device of the game that created the
// GamerServicesComponent.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using AvatarWrestling;

namespace Microsoft.Xna.Framework.GamerServices
{
    public enum AvatarBodyType
    {
        Female,
        Male,
    }

    public class AvatarDescription
    {
        const int DescriptionSize = 1021;
        static readonly Random random = new Random();

        AvatarDescription(byte[] description, float height)
        {
            Description = description;
            Height = height;
        }

        public byte[] Description { get; private set; }

        /// <summary>
        /// Height in metres, between Avatar.MinAvatarHeight and Avatar.MaxAvatarHeight.
        /// </summary>
        public float Height { get; private set; }

        public bool IsValid
        {
            get { return true; }
        }

        public static AvatarDescription CreateRandom()
        {
            return CreateRandom(random.Next(2) == 0 ? AvatarBodyType.Female : AvatarBodyType.Male);
        }

        public static AvatarDescription CreateRandom(AvatarBodyType bodyType)
        {
            lock (random)
            {
                byte[] bytes = new byte[DescriptionSize];
                random.NextBytes(bytes);
                float height = Avatar.MinAvatarHeight + (float)random.NextDouble() * (Avatar.MaxAvatarHeight - Avatar.MinAvatarHeight);
                return new AvatarDescription(bytes, height);
            }
        }

        /// <summary>
        /// A gamer's own avatar cannot be read here, so the call completes at once with a random
        /// description.
        /// </summary>
        public static IAsyncResult BeginGetFromGamer(Gamer gamer, AsyncCallback callback, object state)
        {
            CompletedAsyncResult result = new CompletedAsyncResult(state, CreateRandom());
            if (callback != null)
            {
                callback(result);
            }
            return result;
        }

        public static AvatarDescription EndGetFromGamer(IAsyncResult result)
        {
            return (AvatarDescription)((CompletedAsyncResult)result).Value;
        }
    }

    public enum AvatarRendererState
    {
        Ready,
    }

    public class AvatarRenderer : IDisposable
    {
        const float HalfWidth = 0.25f;
        static readonly VertexPositionNormalTexture[] boxVertices = CreateBox();

        readonly AvatarDescription description;
        BasicEffect effect;

        public AvatarRenderer(AvatarDescription description)
        {
            this.description = description;
            World = Matrix.Identity;
            View = Matrix.Identity;
            Projection = Matrix.Identity;
            AmbientLightColor = new Vector3(0.4f);
            LightColor = new Vector3(0.6f);
            LightDirection = Vector3.Normalize(new Vector3(-1f, -1f, -1f));
        }

        public AvatarRendererState State
        {
            get { return AvatarRendererState.Ready; }
        }

        public bool IsDisposed { get; private set; }

        public Matrix World { get; set; }

        public Matrix View { get; set; }

        public Matrix Projection { get; set; }

        public Vector3 AmbientLightColor { get; set; }

        public Vector3 LightColor { get; set; }

        public Vector3 LightDirection { get; set; }

        /// <summary>
        /// Draws a box 0.5 wide and deep whose base is centred on World's origin and which rises
        /// by the description's height. Bones and expression are not shown.
        /// </summary>
        public void Draw(IList<Matrix> bones, AvatarExpression expression)
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException("AvatarRenderer");
            }
            Game game = GamerServicesComponent.CurrentGame;
            if (game == null)
            {
                throw new InvalidOperationException("A GamerServicesComponent must be created before avatars are drawn.");
            }
            GraphicsDevice device = game.GraphicsDevice;

            if (effect == null || effect.GraphicsDevice != device)
            {
                if (effect != null)
                {
                    effect.Dispose();
                }
                effect = new BasicEffect(device);
                effect.DirectionalLight1.Enabled = false;
                effect.DirectionalLight2.Enabled = false;
            }

            Matrix world = Matrix.CreateScale(1f, description.Height, 1f) * World;
            effect.World = world;
            effect.View = View;
            effect.Projection = Projection;
            // A flattened world (the shadow pass) has no inverse to light its normals with.
            effect.LightingEnabled = Math.Abs(world.Determinant()) > 1e-6f;
            effect.AmbientLightColor = AmbientLightColor;
            effect.DirectionalLight0.Enabled = true;
            effect.DirectionalLight0.DiffuseColor = LightColor;
            effect.DirectionalLight0.SpecularColor = Vector3.Zero;
            effect.DirectionalLight0.Direction = LightDirection == Vector3.Zero ? Vector3.Down : Vector3.Normalize(LightDirection);

            DepthStencilState depthStencil = device.DepthStencilState;
            RasterizerState rasterizer = device.RasterizerState;
            device.DepthStencilState = DepthStencilState.Default;
            device.RasterizerState = RasterizerState.CullNone;

            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
            {
                pass.Apply();
                device.DrawUserPrimitives(PrimitiveType.TriangleList, boxVertices, 0, boxVertices.Length / 3);
            }

            device.DepthStencilState = depthStencil;
            device.RasterizerState = rasterizer;
        }

        public void Dispose()
        {
            if (effect != null)
            {
                effect.Dispose();
                effect = null;
            }
            IsDisposed = true;
        }

        /// <summary>
        /// Two triangles for each face of a box from y = 0 to y = 1, HalfWidth either side of the
        /// y axis in x and z.
        /// </summary>
        static VertexPositionNormalTexture[] CreateBox()
        {
            Vector3[] normals = { Vector3.Up, Vector3.Down, Vector3.Left, Vector3.Right, Vector3.Forward, Vector3.Backward };
            List<VertexPositionNormalTexture> vertices = new List<VertexPositionNormalTexture>();

            foreach (Vector3 normal in normals)
            {
                Vector3 side1 = new Vector3(normal.Y, normal.Z, normal.X);
                Vector3 side2 = Vector3.Cross(normal, side1);
                Vector3[] corners =
                {
                    normal - side1 - side2,
                    normal - side1 + side2,
                    normal + side1 + side2,
                    normal + side1 - side2,
                };
                int[] order = { 0, 1, 2, 0, 2, 3 };
                foreach (int i in order)
                {
                    Vector3 c = corners[i];
                    Vector3 position = new Vector3(c.X * HalfWidth, (c.Y + 1f) * 0.5f, c.Z * HalfWidth);
                    vertices.Add(new VertexPositionNormalTexture(position, normal, Vector2.Zero));
                }
            }
            return vertices.ToArray();
        }
    }
}

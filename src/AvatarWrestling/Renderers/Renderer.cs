/*
 * Draws one frame of a match in layers. The order is a depth-state reset, the arena, each non-null
 * avatar (with wire boxes around its bounds when a debug drawer is set), listeners of
 * EventManager.PostAvatarRender, then a 2D layer of life bars, other drawables, popups, the
 * ready/fight countdown image and the pause overlay. Later layers draw over earlier ones, so the
 * order of these calls decides what appears on top. Generate always builds an XboxRenderer and
 * gives it Game1's graphics device and sprite batch.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using CollisionSample;

namespace AvatarWrestling.Renderers
{
    public class Renderer
    {
        public GraphicsDevice GraphicsDevice;
        public SpriteBatch SpriteBatch;

        Texture2D groundTexture;
        DebugDraw debugDraw;
        
        Mockup game;

        public void SetGroundTexture(Texture2D in_tex)
        {
            this.groundTexture = in_tex;
        }

        public static Renderer Generate(Mockup in_game)
        {
            Renderer r = null;

            r = new XboxRenderer(in_game);
            r.GraphicsDevice = Game1.Instance.GraphicsDevice;
            r.SpriteBatch = Game1.Instance.SpriteBatch;
            r.game = in_game;
            return r;
        }

        public virtual void Render()
        {
            Camera camera = game.camera;
            GraphicsDevice g = Game1.Instance.GraphicsDevice;
            // Resetting the depth state here makes the 3D passes depth-test normally, whatever
            // state earlier drawing left behind.
            g.DepthStencilState = DepthStencilState.Default;
            
            game.arena.Render(this);

            foreach (Coin coin in game.coins)
            {
                if (coin.visible)
                    MyModel.DrawModel(camera, coin.model, coin.position, coin.rotation);
            }

            #region Debug Draw

            // The else after this block belongs to the avatar loop below, so avatars are drawn
            // exactly once in either case.
            if (this.debugDraw != null)
            {
                this.debugDraw.Begin(camera.view, camera.projection);

                foreach (Avatar avatar in game.avatars)
                {
                    if (avatar != null)
                    {
                        avatar.Render();
                        foreach (BoundingBox bb in avatar.bounds)
                            this.debugDraw.DrawWireBox(bb, Color.White);
                    }
                }

                this.debugDraw.End();
            }
            else
#endregion
            foreach (Avatar avatar in game.avatars)
            {
                if (avatar != null)
                    avatar.Render();
            }

            if (EventManager.PostAvatarRender != null)
            {
                EventManager.PostAvatarRender(this);
            }

            {
                for (int i = 0; i < this.game.lifebars.Count; i++)
                {
                    this.game.lifebars[i].Render();
                }
                foreach (IDrawable drawable in this.game.drawables)
                    drawable.Render(this.SpriteBatch);

                // The rectangle covers the whole viewport, so each overlay texture is stretched
                // over the full screen.
                Rectangle r = new Rectangle(0, 0, g.Viewport.Width, g.Viewport.Height);

                foreach (IPopup p in game.popups) 
                    p.Render(camera);

                // A positive countdown below 1 shows tFight, a value from 1 up to 2 shows tReady,
                // and 2 or more shows nothing. For example, 1.5 shows tReady.
                if (game.countdown > 0)
                {
                    if (game.countdown < 1f)
                    {
                        this.SpriteBatch.Draw(game.tFight, r, Color.White);
                    }
                    else if (game.countdown < 2f)
                    {
                        this.SpriteBatch.Draw(game.tReady, r, Color.White);
                    }
                }

                // The pause overlay is drawn last so it covers everything else.
                if (game.paused)
                    this.SpriteBatch.Draw(game.pauseTexture, r, Color.White);
            }
        }
    }
}

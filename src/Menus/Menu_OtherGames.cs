/*
 * Plays a trailer video inside a frame on a promotional page and goes back to the previous scene
 * when any pad presses A. Playback begins once more than a second of fixed ticks has built up, and
 * Update calls Play again whenever the player reports Stopped, so the video repeats after it ends.
 * Render draws the video only while it is Playing. Pressing A stops and disposes the player before
 * the scene switches.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Media;
using AvatarWrestling;

namespace Menus
{
    public class Menu_OtherGames : InputMenu
    {
        MovieClip prev;
        Video vid;
        VideoPlayer vp;
        float timer;
        public Menu_OtherGames(Game1 in_game, IInputDevice[] in_dev, Input[] in_inp, MovieClip in_prev)
            : base(in_game)
        {
            vid = game.Content.Load<Video>("afoTrailer");
            vp = new VideoPlayer();
            // Plays the video at a quarter of full volume.
            vp.Volume = 0.25f;
            prev = in_prev;
            inputDevices = in_dev;
            inputs = in_inp;
            tOverlay = game.Content.Load<Texture2D>("gfx/menu_games_AFO");
        }
        public override void Update()
        {
            // The timer is never reset, so the one-second delay applies only once per instance.
            timer+=Time.fixedDeltaTime;
            if (timer > 1 && vp.State == MediaState.Stopped)
            {
                vp.Play(vid);
            }
            for (int i = 0; i < Constants.MAXPLAYERS; i++)
            {
                inputDevices[i].Update();
                inputDevices[i].Update(inputs[i]);
                Input input = inputs[i];

                if (input.NewPress(Input.A))
                {
                    vp.Stop();
                    vp.Dispose();
                    Game1.scene = prev;
                    return;
                }
            }
        }
        public override void Render()
        {
            SpriteBatch.Draw(tBackgroundDark, Vector2.Zero, Color.White);
            SpriteBatch.Draw(tOverlay, Vector2.Zero, Color.White);

            // r is the on-screen frame; r2 crops 30 pixels from each side of the source, so a
            // 1280-wide video would sample 1220 columns starting at x 30, stretched into the
            // 537-wide frame.
            Rectangle r = new Rectangle(566, 186, 537, 346);
            Rectangle r2 = new Rectangle(30, 0, vid.Width-60, vid.Height);
            
            if (vp.State == MediaState.Playing)
            {
                SpriteBatch.Draw(vp.GetTexture(), r, r2, Color.White);
            }
        }
    }
}

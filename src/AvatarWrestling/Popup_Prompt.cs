/*
 * Shows an A, B, X or Y button icon beside a text at an avatar's screen position, and marks itself
 * finished once its owning state finishes.
 */
namespace AvatarWrestling
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using CollisionSample;

    public class Popup_Prompt : IPopup
    {
        private int button;
        private Texture2D buttonTex;
        public bool finished;
        public string text = "TESTEST";
        public WS_Single ownerState;
        public Vector3 position;
        public SpriteBatch spriteBatch;

        public bool Finished
        {
            get { return finished; }
        }

        /// <summary>
        /// idx 0 to 3 picks A, B, X or Y; any other value falls outside the names array.
        /// </summary>
        public void SetButton(int idx)
        {
            string[] names = { 
                "gfx/xboxControllerButtonA",
                "gfx/xboxControllerButtonB",
                "gfx/xboxControllerButtonX",
                "gfx/xboxControllerButtonY" };

            button = idx;
            buttonTex = Game1.Instance.Content.Load<Texture2D>(names[idx]);
        }

        public void Update()
        {
            if (ownerState.finished)
            {
                finished = true;
            }
            // The prompt follows the owner's avatar on each update, so ownerState must be set
            // before Update runs.
            position = ownerState.Avatar.position;
        }

        public void Render(Camera cam)
        {
            Vector2 p = Helpers.ScreenCoords(position, ref cam.view, ref cam.projection);
            p.X += 20;

            MovieClip.MyDrawString(Game1.impactFont, text, p, FontAlignment.Center, Color.White);

            float strLength = Game1.impactFont.MeasureString(text).X;
            // The text is centred 20 px right of the point. Moving left by 40 plus half the text
            // width puts the 40 px icon's right edge at the text's left edge, centred vertically
            // on the point.
            p.X -= (40 + strLength / 2);

            Rectangle r = new Rectangle((int)p.X, (int)p.Y - 20, 40, 40);
            spriteBatch.Draw(buttonTex, r, new Rectangle(0, 0, 80, 80), Color.White);
        }
    }
}

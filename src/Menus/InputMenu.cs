/*
 * Base for menu screens. It loads the shared background textures and keeps one Input and one
 * IInputDevice per player slot up to Constants.MAXPLAYERS, with each device generated from the
 * slot's PlayerIndex. Subclasses poll these arrays in Update and pass them on to the next screen.
 * BuyIt opens the marketplace for trial players.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using AvatarWrestling;

namespace Menus
{
    public class InputMenu : MovieClip
    {
        #region Initialization

        public Game1 game;
        public IInputDevice[] inputDevices;
        public Input[] inputs;


        public Texture2D tOverlay;
        public Texture2D tBackground { get; private set; }
        public Texture2D tBackgroundDark { get; private set; }

        /// <summary>
        /// tOverlay is not set here; each subclass loads its own.
        /// </summary>
        public InputMenu(Game1 in_game)
        {
            tBackground = in_game.Content.Load<Texture2D>("gfx/menu_background");
            tBackgroundDark = in_game.Content.Load<Texture2D>("gfx/menu_background_dark");
            game = in_game;
            inputs = new Input[Constants.MAXPLAYERS];
            inputDevices = new IInputDevice[Constants.MAXPLAYERS];
            for (int i = 0; i < Constants.MAXPLAYERS; i++)
            {
                inputDevices[i] = HumanPlayer.GenerateDevice((PlayerIndex)i);
                inputs[i] = new Input();
            }

        }

        /// <summary>
        /// Used in menu_charSelection.  Removes any inputs for any players that go inactive
        /// </summary>
        protected void InitInputs()
        {
            // Replaces both arrays with new objects, so any device or button state held by the old
            // ones is dropped.
            inputs = new Input[Constants.MAXPLAYERS];
            inputDevices = new IInputDevice[Constants.MAXPLAYERS];
            for (int i = 0; i < Constants.MAXPLAYERS; i++)
            {
                inputDevices[i] = HumanPlayer.GenerateDevice((PlayerIndex)i);
                inputs[i] = new Input();
            }
        }

        /// <summary>
        /// Does nothing outside trial mode, or while the Guide is already showing. It opens the
        /// marketplace only for a signed-in gamer with AllowPurchaseContent; otherwise it shows a
        /// message box when showError is true. Exceptions are logged and not rethrown.
        /// </summary>
        protected void BuyIt(PlayerIndex in_pIdx, bool showError)
        {
            try
            {
                if (Game1.isTrial == false)
                    return;
                var gamer = Helpers.GetGamer((int)in_pIdx);
                bool allow = gamer != null && gamer.Privileges.AllowPurchaseContent;
                if (Guide.IsVisible == false)
                {
                    if (allow)
                    {
                        Guide.ShowMarketplace(in_pIdx);
                    }
                    else
                    if (showError)
                        Guide.BeginShowMessageBox("Woops!", "Please sign in with a profile that is allowed to purchase content.", new string[] { "OK" }, 0, MessageBoxIcon.None, null, null);
                }
            }
            catch (Exception e)
            {
                Game1.Log(e.Message);
            }
        }

        #endregion
    }
}

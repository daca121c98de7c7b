/*
 * Title screen. It shows PRESS START until any player makes a new START press, then a five-item
 * list that every player can move with UP and DOWN. A opens the screen for the selected item,
 * passing on the shared input arrays. X calls BuyIt, and holding BACK for a full second exits the
 * game.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using AvatarWrestling;

namespace Menus
{
    public class Menu_Start : InputMenu
    {
        #region Initialization

        public bool showMenu = false;
        private int selectedIdx = 0;
        public float quitTimer = 0;

        /// <summary>
        /// The order must match the cases in ChooseItem: 0 play, 1 how to play, 2 tell friends, 3
        /// more games, 4 credits.
        /// </summary>
        private string[] items = new string[]{
            "PLAY",
            "HOW TO PLAY",
            "TELL FRIENDS",
            "MORE GAMES",
            "CREDITS"
        };

        public Menu_Start(Game1 in_game):base(in_game)
        {
            tOverlay = Game1.Instance.Content.Load<Texture2D>("gfx/menu_start");
        }

        #endregion

        #region Update

        /// <summary>
        /// Players are handled in slot order, so two players pressing DOWN in the same frame move
        /// the selection twice. The break after START skips the remaining players for that frame.
        /// </summary>
        public override void Update()
        {
            bool quit = false;
            for (int i = 0; i < Constants.MAXPLAYERS; i++)
            {
                IInputDevice device = inputDevices[i];
                device.Update();
                device.Update(inputs[i]);
                Input input = inputs[i];
                if (showMenu == false)
                {
                    if (input.NewPress(Input.START))
                    {
                        showMenu = true;
                        break;
                    }
                }
                else
                {
                    if (input.NewPress(Input.UP))
                    {
                        if (selectedIdx > 0)
                            selectedIdx--;
                    }
                    if (input.NewPress(Input.DOWN))
                    {
                        if (selectedIdx < items.Length - 1)
                            selectedIdx++;
                    }
                    if (input.NewPress(Input.X))
                    {
                        BuyIt((PlayerIndex)i, false);
                    }
                    if (input.NewPress(Input.A))
                    {
                        ChooseItem(i);
                    }
                    // Uses the held state rather than a new press, and any one player holding BACK
                    // counts.
                    if(input.buttons[Input.BACK])
                    {
                        quit = true;
                    }
                }

            }
            // Any frame in which no player holds BACK resets the count, so the second of holding
            // must be unbroken.
            if(!quit)
            {
                quitTimer = 0;
            }else
            {
                quitTimer += Time.fixedDeltaTime;
            }
            if(quitTimer>=1)
            {
                game.Exit();
            }
        }

        /// <summary>
        /// in_idx is the slot that pressed A. Play builds a new Menu_CharSelect and adds that
        /// player.
        /// </summary>
        private void ChooseItem(int in_idx)
        {
            switch (selectedIdx)
            {
                case 0:
                    Menu_CharSelect charSelect = new Menu_CharSelect(Game1.Instance);
                    charSelect.inputDevices = inputDevices;
                    charSelect.inputs = inputs;
                    charSelect.AddPlayer(in_idx);
                    Game1.scene = charSelect;
                    break;
                case 1:
                    Game1.scene = new Menu_HowToPlay(game, inputDevices, inputs,this);
                    break;
                case 2:
                    // Needs the Guide closed and a signed-in gamer whose communication privilege
                    // is not Blocked; otherwise it shows a message box. The break inside the try
                    // leaves the switch. Exceptions are logged.
                    try
                    {
                    if (Guide.IsVisible == false)
                    {
                        var gamer = Helpers.GetGamer(in_idx);
                        if (gamer == null || gamer.Privileges.AllowCommunication == GamerPrivilegeSetting.Blocked)
                        {
                            Guide.BeginShowMessageBox("Woops!", "Must be signed in with a profile with messaging priviledges.", new String[] { "OK" }, 0, MessageBoxIcon.None, null, null);
                            break;
                        }

                        FriendCollection friends = gamer.GetFriends();
                        Guide.ShowComposeMessage((PlayerIndex)in_idx, "You should check out Avatar Pro Wrestling!  Get it from the indie games section!", friends);
                    }
                }
                catch(Exception e)
                {
                    Game1.Log(e.Message);
                }
                    break;
                case 3:
                    Game1.scene = new Menu_OtherGames(game, inputDevices, inputs, this);
                    break;
                case 4:
                    Game1.scene = new Menu_Credits(game, inputDevices, inputs, this);
                    break;
            }
        }

        #endregion

        #region Render

        /// <summary>
        /// The overlay is drawn 25 pixels higher. Items sit 45 pixels apart from y 450, with the
        /// selected one in white and the rest in dark grey.
        /// </summary>
        public override void Render()
        {
            SpriteBatch.Draw(tBackground, Vector2.Zero, Color.White);
            SpriteBatch.Draw(tOverlay, new Vector2(0, -25), Color.White);
            if (showMenu == false)
            {
                MyDrawString(Game1.impactFont, "PRESS START", new Vector2(640, 540), FontAlignment.Center, Color.White);
            }
            else
            {
                Color normal = new Color(.2f, .2f, .2f);
                for (int i = 0; i < items.Length; i++)
                {
                    MyDrawString(Game1.impactFont, items[i], new Vector2(640, 450 + i * 45), FontAlignment.Center, i == selectedIdx ? Color.White : normal);
                }
            }
        }
        #endregion
    }
}

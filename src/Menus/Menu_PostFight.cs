/*
 * Results screen after a match. It ranks the mock's avatars with Avatar.SortByScore, plays
 * Celebrate on the winner and Clap on the others, and draws each player's rank, points and damage.
 * A new A press from any player switches to the shared Menu_CharSelect instance with this screen's
 * input arrays; in trial mode it also calls BuyIt.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using AvatarWrestling;

namespace Menus
{
    public class Menu_PostFight : InputMenu
    {
        List<Avatar> avatars;
        List<Avatar> sortedAvatars;
        Mockup mock;
        /// <summary>
        /// Indexed by position in sortedAvatars, so it covers at most four ranked avatars.
        /// </summary>
        string[] ranks = new string[] { "1ST", "2ND", "3RD", "4TH" };

        MenuAvatarDisplay avatarDisplay;

        public Menu_PostFight(Mockup in_mock) : base(in_mock.game)
        {
            this.avatarDisplay = new MenuAvatarDisplay(game, in_mock.avatars);

            mock = in_mock;
            tOverlay = Game1.Instance.Content.Load<Texture2D>("gfx/menu_charSelect");
            avatars = mock.avatars;
            // Fresh arrays are built, and each device is polled once before the first Update.
            inputs = new Input[Constants.MAXPLAYERS];
            inputDevices = new IInputDevice[Constants.MAXPLAYERS];
            for (int i = 0; i < Constants.MAXPLAYERS; i++)
            {
                inputDevices[i] = HumanPlayer.GenerateDevice((PlayerIndex)i);
                inputs[i] = new Input();
                inputDevices[i].Update();
                inputDevices[i].Update(inputs[i]);
            }

            // A sorted copy, so avatars keeps the player order used for the screen columns while
            // sortedAvatars holds the ranking, winner at index 0.
            sortedAvatars = new List<Avatar>(avatars);
            sortedAvatars.Sort(Avatar.SortByScore);


            for (int i = 0; i < sortedAvatars.Count; i++)
            {
                Avatar avatar = sortedAvatars[i];
                // Animations are looked up by avatarNum and start at a random offset of
                // MyRandom.NextDouble()*0.6 seconds, so the avatars do not move in lockstep.
                avatarDisplay.avatars[avatar.avatarNum].Play(i == 0 ? AvatarAnimationPreset.Celebrate : AvatarAnimationPreset.Clap).CurrentPosition = TimeSpan.FromSeconds(MyRandom.NextDouble()*.6f);
            }
        }



        /// <summary>
        /// Only slots that have an avatar are polled. If several players press A in the same frame,
        /// the highest index becomes pIdx.
        /// </summary>
        public override void Update()
        {
            int pIdx = 0;
            bool proceed = false;
            for (int i = 0; i < avatars.Count; i++)
            {
                inputDevices[i].Update();
                inputDevices[i].Update(inputs[i]);
                Input input = inputs[i];
                if (input.NewPress(Input.A))
                {
                    proceed = true;
                    pIdx = i;
                }
                avatarDisplay.Update(i);
            }
            if (proceed)
            {
                // Both branches switch to the character select. Trial mode also calls BuyIt
                // without an error message.
                if (Game1.isTrial)
                {
                    Menu_CharSelect charSelect = Menu_CharSelect.Instance;
                    charSelect.inputDevices = inputDevices;
                    charSelect.inputs = inputs;
                    Game1.scene = charSelect;
                    BuyIt((PlayerIndex)pIdx, false);
                }
                else
                {
                    Menu_CharSelect charSelect = Menu_CharSelect.Instance;
                    charSelect.inputDevices = inputDevices;
                    charSelect.inputs = inputs;
                    Game1.scene = charSelect;
                }
            }
        }

        /// <summary>
        /// Columns are 229 pixels apart. Player 2 (i = 1) has its dark box from x 447 and its text
        /// centred at x 535.
        /// </summary>
        public override void Render()
        {
            SpriteBatch.Draw(tBackgroundDark, Vector2.Zero, new Rectangle(0, 0, game.GraphicsDevice.Viewport.Width, game.GraphicsDevice.Viewport.Height), Color.White);
            SpriteBatch.Draw(tOverlay, Vector2.Zero, new Rectangle(0, 0, game.GraphicsDevice.Viewport.Width, game.GraphicsDevice.Viewport.Height), Color.White);
            for (int i = 0; i < avatars.Count; i++)
            {
                // Rank is the avatar's position in the sorted list; 0 is the winner, shown in
                // white while the others are grey.
                int rank = (sortedAvatars.IndexOf(avatars[i]));


                avatarDisplay.Render(i);

                SpriteBatch.Draw(Game1.pixel, new Rectangle(218 + i * 229, 427, 181, 166), new Color(0, 0, 0, .75f));

                MyDrawString(Game1.impactFont, "P" + (i + 1), new Vector2(306 + i * 229, 118), FontAlignment.Center, Color.White);
                MyDrawString(Game1.impactFont, ranks[rank], new Vector2(306 + i * 229, 465), FontAlignment.Center, Color.Yellow);
                MyDrawString(Game1.impactFont, avatars[i].points.ToString(), new Vector2(306 + i * 229, 510), FontAlignment.Center, rank == 0 ? Color.White : Color.Gray);
                MyDrawString(Game1.impactFont, avatars[i].outDamage.ToString(), new Vector2(306 + i * 229, 560), FontAlignment.Center, rank == 0 ? Color.White : Color.Gray);
            }
            MyDrawString(Game1.impactFont, "PIN", new Vector2(185f, 510f), FontAlignment.Center, Color.White);
            MyDrawString(Game1.impactFont, "DMG", new Vector2(185f, 560f), FontAlignment.Center, Color.White);

            MyDrawString(Game1.impactFont, "A: CONTINUE", new Vector2(640, 615), FontAlignment.Center, Color.White);
        }
    }
}

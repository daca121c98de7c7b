/*
 * Runs the character select screen. Each slot is joined by its pad's A or Start and filled with
 * the signed-in gamer's avatar, which is fetched asynchronously, or is filled as an AI slot with
 * RB. Per-slot state lives in parallel arrays indexed by slot, and setupInfo.players[i] holds the
 * slot index for a human and -1 for an AI. A press of A is tracked across frames, and the match
 * only moves on when A is released, at least two slots are joined and no avatar fetch is pending.
 * StartGame then copies avatars and teams into setupInfo and opens stage select.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using AvatarWrestling;

namespace Menus
{
    public class Menu_CharSelect : InputMenu
    {
        public static Menu_CharSelect Instance;
        bool[] joined;
        public SetupInfo setupInfo;
        bool prevStart = false;
        MenuAvatarDisplay avatarDisplay;
        /// <summary>
        /// Counts avatar fetches started by AddPlayer that have not finished; StartGame will not
        /// proceed while it is above zero.
        /// </summary>
        int callbacksWaiting;
        Texture2D[] portraits = new Texture2D[Constants.MAXPLAYERS];
        string[] gamerTags = new string[Constants.MAXPLAYERS]; 
        Vector3 p = new Vector3(0, 1.85f, 7.50f);
        Vector3 t = new Vector3(0, 0.85f, 0f);

        public Menu_CharSelect(Game1 in_game) : base(in_game)
        {
            avatarDisplay = new MenuAvatarDisplay(in_game);
            Instance = this;
            this.tOverlay = Game1.Instance.Content.Load<Texture2D>("gfx/menu_charSelect");
            setupInfo = new SetupInfo();
            // Because matchSize equals MAXPLAYERS, loops bounded by matchSize cover every slot.
            setupInfo.matchSize = Constants.MAXPLAYERS;
            this.joined = new bool[Constants.MAXPLAYERS];
        }

        /// <summary>
        /// Completion handler for BeginGetFromGamer, where AsyncState carries the slot index that
        /// AddPlayer passed in. An invalid description or any exception falls back to a random
        /// avatar, so the slot still gets an avatar and the counter still drops.
        /// </summary>
        public void GetDescCallback(IAsyncResult target)
        {
            AvatarDescription desc;
            int idx = (int)target.AsyncState;

            try
            {
                desc = AvatarDescription.EndGetFromGamer(target);
                if (!desc.IsValid) desc = Helpers.CreateRandomDescription();
                avatarDisplay.Add(idx, desc);
            
            }
            catch
            {
                desc = Helpers.CreateRandomDescription();
                avatarDisplay.avatars[idx] = new MenuAvatar(desc);
                avatarDisplay.Add(idx, desc);
            }
        
            callbacksWaiting--;
        }

        /// <summary>
        /// The portrait index comes from the gamer's PlayerIndex; if the profile or picture cannot
        /// be read, Game1.pixel is stored instead.
        /// </summary>
        public void GetGamerPicture(SignedInGamer gamer)
        {
            int idx = (int)gamer.PlayerIndex;
            try
            {
                GamerProfile profile = gamer.GetProfile();
                using (Stream picture = profile.GetGamerPicture())
                    portraits[idx] = Texture2D.FromStream(game.GraphicsDevice, picture);
            }
            catch
            {
                portraits[idx] = Game1.pixel;
            }
        }
        public void SetTeams(int[] in_teams)
        {
            setupInfo.teams = in_teams;
        }
        private void StartGame()
        {
            int numJoined = 0;
            int numHumans = 0;
            for (int i = 0; i < joined.Length; i++)
            {
                if (joined[i]) 
                {
                    numJoined++;
                    if (setupInfo.players[i] != -1) numHumans++;
                }
            }
            // Fewer than two joined slots, counting humans and AI alike, stops the start here.
            if (numJoined < 2) return;

            setupInfo.teams = new int[Constants.MAXPLAYERS];
            setupInfo.joined = joined;

            setupInfo.portraits = portraits;

            // Returning here skips the copy below, so the next release of A tries again once the
            // fetches have finished.
            if (callbacksWaiting > 0)
            {
                // wait for all of them to come back from networking
                return;
            }

            foreach (MenuAvatar m in avatarDisplay.avatars)
            {
                if (m != null)
                {
                    // Array.IndexOf recovers m's slot; every slot holds a separately constructed
                    // MenuAvatar, so the index found is that slot.
                    setupInfo.descriptions[Array.IndexOf(avatarDisplay.avatars, m)] = m.description;
                    setupInfo.renderers[Array.IndexOf(avatarDisplay.avatars, m)] = m.renderer;
                }
            }

            for (int i = 0; i < setupInfo.matchSize; i++)
            {
                // Each slot gets its own team number; with four slots the teams are 0, 1, 2 and 3.
                setupInfo.teams[i] = i;
            }

            // Stage select keeps this menu so it can come back here and fill in setupInfo.
            Game1.scene = new Menu_StageSelect(game, this);
        }

        /// <summary>
        /// Resets every per-slot array and disposes the avatar; it is used for B on a joined slot,
        /// for removing an AI and for clearing every slot when leaving.
        /// </summary>
        private void RemovePlayer(int idx)
        {
            setupInfo.players[idx] = -1;
            joined[idx] = false;
            gamerTags[idx] = null;
            avatarDisplay.Dispose(idx);
            portraits[idx] = null;
        }
        private void RemoveAI()
        {
            // Scans down from the last slot and removes only the first AI it finds, so LB drops
            // the highest-numbered AI.
            for (int i = setupInfo.matchSize - 1; i >= 0; i--)
            {
                if (joined[i] && setupInfo.players[i] == -1)
                {
                    RemovePlayer(i);
                    break;
                }
            }
        }
        private void AddAI()
        {
            // Fills the lowest free slot with one AI, marked by players[i] = -1 and the tag "AI";
            // when every slot is joined nothing happens.
            for (int i = 0; i < setupInfo.matchSize; i++)
            {
                if (!joined[i])
                {
                    setupInfo.players[i] = -1;
                    joined[i] = true;
                    avatarDisplay.Add(i, Helpers.CreateRandomDescription());
                    gamerTags[i] = "AI";
                    break;
                }
            }
        }
        /// <summary>
        /// Disposes the current renderer and gives the same MenuAvatar a new random description and
        /// renderer, so its animation and position carry over; an empty slot gets a new avatar
        /// instead.
        /// </summary>
        private void RandomizeAvatar(int in_idx)
        {
            if (avatarDisplay.avatars[in_idx] != null)
            {
                avatarDisplay.avatars[in_idx].Dispose();
                AvatarDescription desc = AvatarDescription.CreateRandom();
                avatarDisplay.avatars[in_idx].description = desc;
                avatarDisplay.avatars[in_idx].renderer = Helpers.CreateAvatarRenderer(desc);
            }
            else
            {
                avatarDisplay.Add(in_idx, AvatarDescription.CreateRandom());
            }
        }
        /// <summary>
        /// Marks slot i as a human on pad i. With a signed-in gamer, the tag and portrait load at
        /// once, while the avatar arrives later through GetDescCallback, with callbacksWaiting
        /// counting the request. Without a gamer, a random avatar appears straight away and no tag
        /// is set.
        /// </summary>
        public void AddPlayer(int i)
        {
            joined[i] = true;
            setupInfo.players[i] = i;
            bool ok = false;
            SignedInGamer gamer = Helpers.GetGamer(i);
            if (gamer != null)
            { 
                gamerTags[i] = gamer.Gamertag;
                GetGamerPicture(gamer);
                AvatarDescription.BeginGetFromGamer(gamer, GetDescCallback, i);
                callbacksWaiting++;
                ok = true;
            }
            if (!ok)
            {
                avatarDisplay.Add(i, Helpers.CreateRandomDescription());
            }
        }

        public override void Update()
        {
            bool start = false;
            // Input arrays are built on the first update unless another scene has already handed
            // its own over.
            if (inputs == null) InitInputs();
            for (int i = 0; i < Constants.MAXPLAYERS; i++)
            {
                inputDevices[i].Update();
                inputDevices[i].Update(inputs[i]);
                Input input = inputs[i];
                avatarDisplay.Update(i);

                if (joined[i])
                {
                    // Y or B on a joined slot is the only action for that pad this frame: continue
                    // also skips the A, X, RB and LB checks.
                    if (input.NewPress(Input.Y))
                    {
                        RandomizeAvatar(i);
                        continue;
                    }
                    else if (input.NewPress(Input.B))
                    {
                        RemovePlayer(i);
                        continue;
                    }
                    else
                    {
                        // A new press of A sets start, and once the previous frame had start set,
                        // any joined pad still holding A keeps it set.
                        if (!prevStart && input.NewPress(Input.A))
                            start = true;
                        if (prevStart && input[Input.A])
                            start = true;
                    }
                }
                else
                {
                    // B on an empty slot returns to the start menu, handing over the input objects
                    // and clearing every slot; break stops polling the remaining pads.
                    if (input.NewPress(Input.B))
                    {
                        Menu_Start s = new Menu_Start(game);
                        Game1.scene = s;
                        s.showMenu = true;
                        s.inputDevices = inputDevices;
                        s.inputs = inputs;
                        for (int j = 0; j < joined.Length; j++) RemovePlayer(j);
                        break;
                    }
                    if (input.NewPress(Input.START) || input.NewPress(Input.A))
                    {
                        AddPlayer(i);
                    }
                }

                if (input.NewPress(Input.X))
                {
                    // X on any pad calls BuyIt for that pad's index.
                    BuyIt((PlayerIndex)i, true);
                }

                if (input.NewPress(Input.RB))
                {
                    AddAI();
                }
                if (input.NewPress(Input.LB))
                {
                    RemoveAI();
                }
            }
            // StartGame runs on the frame A is released; if it returns early, players must press
            // and release A again.
            if (prevStart && !start)
            {
                StartGame();
            }
            prevStart = start;
        }

        public override void Render()
        {
            SpriteBatch.Draw(Game1.pixel, Constants.screenRect, Color.Black);
            
            SpriteBatch.Draw(tBackgroundDark, 
                             Vector2.Zero, 
                             Color.White);
            SpriteBatch.Draw(tOverlay, 
                             Vector2.Zero,
                             Constants.screenRect,
                             Color.White);

            bool joinedAnyHumans = false;

            int numJoined = 0;
            for (int i = 0; i < setupInfo.matchSize; i++)
            {
                // Slot columns are 229 pixels apart, so slot 0 centres its text at x 304 and slot
                // 1 at 533; the 189-wide portrait drawn at 209 plus the offset centres near the
                // same x.
                int off = i * 229;
                if (!joined[i])
                {
                    MovieClip.MyDrawString(Game1.impactFont, "PRESS A", new Vector2(304+off, 270), FontAlignment.Center, Color.White);
                }
                else
                {
                    // joinedAnyHumans only controls whether the Y hint is shown.
                    if (setupInfo.players[i] != -1) joinedAnyHumans = true;
                    numJoined++;
                    MovieClip.MyDrawString(Game1.impactFont, gamerTags[i], new Vector2(306 + i * 229, 118), FontAlignment.Center, 
                        Color.White, Vector2.One/1.25f, Vector2.One*2);
                }
                if (portraits[i] != null) SpriteBatch.Draw(portraits[i], new Rectangle(209 + off, 172, 189, 189), Color.White);

                avatarDisplay.Render(i);
            }

            int offY = 0;

            // BEGIN appears only when two or more slots are joined, which matches the check in
            // StartGame.
            if (numJoined > 1)
            {
                MovieClip.MyDrawString(Game1.impactFont, "A: BEGIN", new Vector2(640, 490 + (offY++) * 57), FontAlignment.Center, Color.White);
            }
            else
            {
                MovieClip.MyDrawString(Game1.impactFont, "A: JOIN", new Vector2(640, 490 + (offY++) * 57), FontAlignment.Center, Color.White);
            }
            if (joinedAnyHumans)
                MovieClip.MyDrawString(Game1.impactFont, "Y: RANDOMIZE AVATAR", new Vector2(640, 490 + (offY++) * 57), FontAlignment.Center, Color.White);
            MovieClip.MyDrawString(Game1.impactFont, "RB/LB: ADD/REMOVE AI", new Vector2(640, 490 + (offY++) * 57), FontAlignment.Center, Color.White);
            if (Game1.isTrial)
            {
                MovieClip.MyDrawString(Game1.impactFont, "X: UNLOCK FULL VERSION", new Vector2(640, 490 + (offY++) * 57), FontAlignment.Center, Color.White);
            }
        }
    }
}

/*
 * Lets the players choose the stage, time limit and life percentage, then writes these into the
 * character select's setupInfo and starts a Mockup scene. UP and DOWN move the highlight over
 * three rows (0 stage, 1 time limit, 2 life), and LEFT and RIGHT change the highlighted value. In
 * trial mode, changing time or life, or confirming any stage but the first, calls BuyIt instead. A
 * starts a short fade whose finish callback runs StartGame, and pad input is ignored while the
 * fade is active.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using AvatarWrestling;

namespace Menus
{
    public class Menu_StageSelect : InputMenu
    {
        int stageNum;
        /// <summary>
        /// Static, so the chosen life percentage carries over to later stage select screens, while
        /// timeLimit returns to 10 each time; it is stored as a whole percent.
        /// </summary>
        static int lifeScale = 100;
        int timeLimit = 10;
        MenuFader fade;
        int selectedIdx;
        float time = 0;
        /// <summary>
        /// Thumbnails for the three stages, each 228 pixels square, laid side by side at y 722 of
        /// the overlay with 2-pixel gaps; their count bounds stageNum.
        /// </summary>
        Rectangle[] srcRects = new Rectangle[]{
            new Rectangle(  0, 722, 228, 228),
            new Rectangle(230, 722, 228, 228),
            new Rectangle(460, 722, 228, 228),
        };
        Menu_CharSelect charSelect;
        public Menu_StageSelect(Game1 in_game, Menu_CharSelect in_charSelect)
            : base(in_game)
        {
            charSelect = in_charSelect;
            tOverlay = game.Content.Load<Texture2D>("gfx/menu_stageSelect");
        }
        public override void Update()
        {
            time += Time.fixedDeltaTime;

            // While the fade runs, only the fader advances; pad input and base.Update are skipped.
            if (fade != null && fade.active)
            {
                fade.Update();
                return;
            }
            for (int i = 0; i < Constants.MAXPLAYERS; i++)
            {
                inputDevices[i].Update();
                inputDevices[i].Update(inputs[i]);
                Input input = inputs[i];

                if (input.NewPress(Input.B))
                {
                    // Hands the input objects back so character select polls the same devices.
                    charSelect.inputDevices = inputDevices;
                    charSelect.inputs = inputs;
                    Game1.scene = charSelect;
                    return;
                }

                if (input.NewPress(Input.UP))   if (selectedIdx > 0) selectedIdx--;   
                // Keeps the highlighted row within 0 to 2.
                if (input.NewPress(Input.DOWN)) if (selectedIdx < 2) selectedIdx++;   

                if (selectedIdx == 0)
                {
                    if (input.NewPress(Input.LEFT))  if (stageNum > 0) stageNum--;
                    if (input.NewPress(Input.RIGHT)) if (stageNum < srcRects.Length - 1) stageNum++;
                }
                if (selectedIdx == 1)
                {
                    if (Game1.isTrial && (input.NewPress(Input.LEFT) || input.NewPress(Input.RIGHT)))
                    {
                        BuyIt((PlayerIndex)i, true);
                    }
                    else
                    {
                        int incrAmt = 2;
                        // Steps by 2: LEFT subtracts only while above 2 and RIGHT adds only while
                        // below 20, so from 10 the values go 8, 6, 4, 2 down or 12 up to 20.
                        if (input.NewPress(Input.LEFT))  if (timeLimit > incrAmt) timeLimit-=incrAmt;
                        if (input.NewPress(Input.RIGHT)) if (timeLimit < 20) timeLimit+=incrAmt;
                    }
                }
                if (selectedIdx == 2)
                {
                    if (Game1.isTrial && (input.NewPress(Input.LEFT) || input.NewPress(Input.RIGHT)))
                    {
                        BuyIt((PlayerIndex)i, true);
                    }
                    else
                    {
                        int incrAmt = 25;
                        int min = 25;
                        int max = 200;
                        // Steps by 25 between 25 and 200: from 100, LEFT gives 75, 50, 25 and
                        // RIGHT gives 125 up to 200.
                        if (input.NewPress(Input.LEFT))  if (lifeScale > min) lifeScale-=incrAmt;
                        if (input.NewPress(Input.RIGHT)) if (lifeScale < max) lifeScale+=incrAmt;
                    }
                }

                if (input.NewPress(Input.A))
                {
                    // In trial mode only the first stage can be started.
                    if (Game1.isTrial && stageNum != 0)
                    {
                        BuyIt((PlayerIndex)i, true);
                    }
                    else
                    {
                        // Builds a fade of length 0.1 that calls StartGame when it finishes; the
                        // return stops other pads from acting on the same frame.
                        fade = new MenuFader();
                        fade.length = 0.1f;
                        fade.timer = 0;
                        fade.active = true;
                        fade.onFinish = new EXEC_FUNC(StartGame);
                        return;
                    }
                }
                if (input.NewPress(Input.X))
                {
                    BuyIt((PlayerIndex)i, true);
                }

                if (input.NewPress(Input.B))
                {
                    Game1.scene = charSelect;
                }
            }
            // Reached only when no fade started and no pad pressed B.
            base.Update();
        }
        /// <summary>
        /// Loads match and button textures through the content manager, which caches them, before
        /// the Mockup scene is created.
        /// </summary>
        void Preload()
        {
            game.Content.Load<Texture2D>("gfx/hitSpark");
            game.Content.Load<Texture2D>("gfx/ui_mash");    
            game.Content.Load<Texture2D>("gfx/ui_ready");    
            game.Content.Load<Texture2D>("gfx/ui_fight");    
            game.Content.Load<Texture2D>("gfx/ui_gui");    
            game.Content.Load<Texture2D>("gfx/menu_pause");  

            game.Content.Load<Texture2D>("gfx/xboxControllerButtonA");
            game.Content.Load<Texture2D>("gfx/xboxControllerButtonB");
            game.Content.Load<Texture2D>("gfx/xboxControllerButtonX");
            game.Content.Load<Texture2D>("gfx/xboxControllerButtonY");
        }
        void StartGame() 
        {
            Preload();
            // Converts the percent to a scale, so 100 becomes 1.0 and 25 becomes 0.25.
            charSelect.setupInfo.lifeScale = lifeScale/100f;
            charSelect.setupInfo.timeLimit = timeLimit;
            charSelect.setupInfo.stageIdx = stageNum;

            Mockup mockup = new Mockup(game, charSelect.setupInfo);
            // The match uses this menu's input devices.
            mockup.Init(inputDevices);
            Game1.scene = mockup;

        }

        public override void Render()
        {
            SpriteBatch.Draw(tBackgroundDark, Vector2.Zero, Color.White);
            SpriteBatch.Draw(tOverlay, Vector2.Zero, Color.White);

            for (int i = 0; i < srcRects.Length; i++)
            {   
                Color c;
                // The selected stage is tinted black with an alpha of sin(10·time)/10, which
                // swings between -0.1 and 0.1 roughly every 0.63 seconds, so it pulses against the
                // white-tinted thumbnails.
                if (i == stageNum)   c = new Color(0, 0, 0, (float)(System.Math.Sin(time * 10) / 10));
                else   c = Color.White;
                SpriteBatch.Draw(tOverlay, new Vector2(249 + i * 276, 153), srcRects[i], c); 
                if (selectedIdx != 0)
                {
                    // When another row is highlighted, each thumbnail gets a second pass with 25%
                    // black to dim the stage row.
                    SpriteBatch.Draw(tOverlay, new Vector2(249 + i * 276, 153), srcRects[i], new Color(0, 0, 0, 0.25f)); 
                }
            }

            Color boringColor = new Color(0.3f, 0.3f, 0.3f);

            // stageNum is zero-based, so it is shown plus one.
            MovieClip.MyDrawString(Game1.impactFont, "STAGE " +(stageNum+1), new Vector2(640, 100), FontAlignment.Center, selectedIdx == 0 ? Color.White : boringColor);
            MovieClip.MyDrawString(Game1.impactFont, "TIMELIMIT: " + timeLimit, new Vector2(640, 440), FontAlignment.Center, selectedIdx == 1 ? Color.White : boringColor);
            MovieClip.MyDrawString(Game1.impactFont, "LIFE: " + lifeScale + "%", new Vector2(640, 490), FontAlignment.Center, selectedIdx == 2 ? Color.White : boringColor);

            if (selectedIdx == 0) MovieClip.MyDrawString(Game1.impactFont, "<                        >", new Vector2(640, 100), FontAlignment.Center, Color.White);
            if (selectedIdx == 1) MovieClip.MyDrawString(Game1.impactFont, "<                                  >", new Vector2(640, 450), FontAlignment.Center, Color.White);
            if (selectedIdx == 2) MovieClip.MyDrawString(Game1.impactFont, "<                               >", new Vector2(640, 490), FontAlignment.Center, Color.White);

            MovieClip.MyDrawString(Game1.impactFont, "A: CONTINUE", new Vector2(640, 550), FontAlignment.Center, Color.White);
            MovieClip.MyDrawString(Game1.impactFont, "B: BACK", new Vector2(640, 610), FontAlignment.Center, Color.White);

            // Drawn last so the fade covers the whole menu once it has started.
            if (fade != null) fade.Render(SpriteBatch);

            base.Render();
        }
    }
}

/*
 * A fallback game shown after a crash, and the audio service. ExceptionGame opens a 1280x720
 * window, asks the Guide once for an error message box and draws the exception text on a black
 * screen. AudioManager loads the XACT engine, wave bank and sound bank in Initialize, plays
 * effects by Sounds value and music by Music value, and in Update picks menu or fight music from
 * the current scene and pumps the engine. All of its state is static, so the static play methods
 * work only after Initialize has loaded the banks.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;

namespace AvatarWrestling
{
    /// <summary>
    /// Game that is run if the app crashes, showing the error.
    /// </summary>
    public class ExceptionGame : Game
    {
        private const string errorTitle = "Unexpected Error";
        private const string errorMessage = "The game had an unexpected error and had to shut down. We're sorry for the inconvenience.";
        private static readonly string[] errorButtons = { "Exit to Dashboard", "View Error Details" };
        private readonly Exception exception;

        private bool shownMessage;

        private SpriteBatch batch;
        private SpriteFont font;

        public ExceptionGame(Exception e)
            : base()
        {
            GraphicsDeviceManager g = new GraphicsDeviceManager(this);
            g.PreferredBackBufferWidth = 1280;
            g.PreferredBackBufferHeight = 720;
            this.exception = e;
            Content.RootDirectory = "Content";
        }

        /// <summary>
        /// The Guide message box needs gamer services. A new component is added only when Game1 has
        /// none; otherwise Game1's existing component is added after base.Initialize.
        /// </summary>
        protected override void Initialize()
        {
            // Create the gamer services component if it was not already 
            // created dynamically by the Guide.
            if (Game1.GamerServices == null)
            {
                Components.Add(new GamerServicesComponent(this));
            }

            base.Initialize();

            // Make sure the gamer services component is added to the game. 
            if (Game1.GamerServices != null)
            {
                Components.Add(Game1.GamerServices);
            }
        }

        protected override void LoadContent()
        {
            this.batch = new SpriteBatch(GraphicsDevice);
            this.font = Content.Load<SpriteFont>(@"fonts/CommentFont");
        }

        protected override void Update(GameTime gameTime)
        {
            if (!this.shownMessage)
            {
                try
                {
                    // The box is requested only while the Guide is closed, and shownMessage is set
                    // only after the request succeeds. A failure is logged and retried on the next
                    // Update.
                    if (!Guide.IsVisible)
                    {
                        // The callback only completes the asynchronous call and does not read
                        // which button was chosen.
                        Guide.BeginShowMessageBox(
                            PlayerIndex.One,
                            errorTitle,
                            errorMessage,
                            errorButtons,
                            0,
                            MessageBoxIcon.Error,
                            asyncResult => { Guide.EndShowMessageBox(asyncResult); },
                            null);

                        this.shownMessage = true;
                    }
                }
                catch (Exception e)
                {
                    Game1.Log(e.Message);
                }
            }

            base.Update(gameTime);
        }

        protected override void Draw(GameTime gameTime)
        {
            this.GraphicsDevice.Clear(Color.Black);
            Vector2 textPosition;
            {
                Viewport viewport = GraphicsDevice.Viewport;
                // The text starts at the top-left of the title-safe area so the screen edge does
                // not cut it off.
                textPosition = new Vector2(viewport.TitleSafeArea.X, GraphicsDevice.Viewport.TitleSafeArea.Y);
            }
            this.batch.Begin();
            this.batch.DrawString(this.font, this.exception.ToString(), textPosition, Color.White);
            this.batch.End();

            base.Draw(gameTime);
        }
    }

    public class AudioManager : GameComponent
    {
        static AudioEngine engine;
        static WaveBank wavebank;
        static SoundBank soundbank;

        public static AudioManager audioManager;

        static Music currentMusic = Music.None;

        /// <summary>
        /// This array is indexed by (int)Sounds, so its order must line up with the Sounds values.
        /// Index 0 is "hit".
        /// </summary>
        static string[] cueNames = new string[]{ "hit", "woosh_light", "woosh_heavy", "coin_drop", 
            "bell_start", "mat_slam", "mat_stomp", "rope_bounce", "crowd_noise", "backyard_noise", "count_1", "count_2", "count_3" };

        /// <summary>
        /// This array is indexed by (int)Music in the same way.
        /// </summary>
        static string[] musicCueNames = new string[] { "music_menu", "music_fight" };

        public static bool muted = false;

        public AudioManager(Game game) : base(game) 
        {
            audioManager = this;
        }

        public static Cue GetCue(Sounds sound)
        {
            return soundbank.GetCue(cueNames[(int)sound]);
        }

        public static Cue Play(Sounds sound)
        {
            // Returns null when muted, when effects are disabled or after Shutdown has disposed
            // the sound bank, so callers must allow for a null cue.
            if (muted)
                return null;

            if(!Game1.sfxEnabled)
                return null;

            if (soundbank.IsDisposed)
                return null;

            Cue snd = soundbank.GetCue(cueNames[(int)sound]);
            snd.Play();
            return snd;
        }

        public static void ResumeMusic()
        {
            // Resume acts only on a cue that is currently paused.
            if (music != null && music.IsPaused)
                music.Resume();
        }

        public static void PauseMusic()
        {
            if (music != null)
                music.Pause();
        }

        public static void StopMusic(AudioStopOptions o)
        {
            if (music != null)
                music.Stop(o);
            music = null;
            currentMusic = Music.None;
        }

        public static void PlayMusic(Music in_music)
        {
            if (!Game1.musicEnabled)
                return;

            // A playing track is stopped as authored before the new cue replaces it. StopMusic
            // resets currentMusic, which is then set to the new track.
            if(music != null && music.IsPlaying)
                StopMusic(AudioStopOptions.AsAuthored);

            currentMusic = in_music;
            music = soundbank.GetCue(musicCueNames[(int)in_music]);
            music.Play();
        }

        public static Cue Play(Sounds sound, Vector2 pos)
        {
            // Like the other Play, returns null when muted, when effects are disabled or after
            // Shutdown. A fresh default listener is used with the emitter placed at (pos, 0), so
            // the cue is positioned relative to that listener.
            if (muted || !Game1.sfxEnabled || soundbank.IsDisposed)
                return null;

            AudioListener listener = new AudioListener();
            AudioEmitter emitter = new AudioEmitter();

            Cue snd = soundbank.GetCue(cueNames[(int)sound]);

            emitter.Position = new Vector3(pos, 0);
            snd.Apply3D(listener, emitter);

            snd.Play();

            return snd;
        }

        public static void PlayCue(Sounds sound)
        {
            // The sound bank plays the cue without returning it, so the caller gets no Cue to
            // control. Nothing plays when muted or when effects are disabled.
            if (muted || !Game1.sfxEnabled)
                return;

            soundbank.PlayCue(cueNames[(int)sound]);
        }

        static Cue music;

        public override void Update(GameTime gameTime)
        {
            // Outside a Mockup scene and the other-games menu, menu music is kept playing. Inside
            // a Mockup, fight music starts once the countdown is 0 or less, and before that music
            // is stopped every frame.
            if (currentMusic != Music.Menu && !(Game1.scene is Mockup) && !(Game1.scene is Menus.Menu_OtherGames))
            {
                PlayMusic(Music.Menu);
            }
            
            if (currentMusic != Music.Fight && Game1.scene is Mockup)
            {
                if(Mockup.Instance.countdown <= 0f)
                    PlayMusic(Music.Fight);
                else
                    StopMusic(AudioStopOptions.Immediate);
            }

            // Stop sounds from menus that have more than one.
            if (music != null && !music.IsStopped
                && Game1.scene is Menus.Menu_OtherGames)
                StopMusic(AudioStopOptions.AsAuthored);

            // The XACT engine must be updated every frame for cues to play and change state.
            engine.Update();

            base.Update(gameTime);
        }

        public static void Play(Cue cue)
        {
            cue.Play();
        }

        public override void Initialize()
        {
            base.Initialize();

            // The engine is created first because the wave bank and sound bank are built from it.
            // Shutdown disposes them in the reverse order.
            engine = new AudioEngine("Content/Audio/sound.xgs");
            wavebank = new WaveBank(engine, "Content/Audio/Wave Bank.xwb");
            soundbank = new SoundBank(engine, "Content/Audio/Sound Bank.xsb");
        }

        public static void Shutdown()
        {
            soundbank.Dispose();
            wavebank.Dispose();
            engine.Dispose();
        }
    }
}

/*
 * Runs one wrestling match: it builds the arena, ropes, avatars, players and lifebars from the
 * setup, then advances everything on a fixed step. Update reads menu input for pause, exit and
 * frame stepping, and waits out the start countdown. It then moves updatables, ropes and avatars,
 * starts computer grapples, and drives the WrestleState list in three passes; states queued in
 * nextStates during the frame join the active list. Avatar motion and damage reach avatars through
 * each avatar's postInfo, applied between a state's PreProcess and PostProcess. The static
 * Instance points at the most recently constructed match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using CohenSutherland;

namespace AvatarWrestling
{
	public class Mockup : MovieClip
	{
		/// <summary>
		/// Largest Z gap at which a running enemy still counts as in line; NearbyStuff uses it.
		/// </summary>
		public const int Z_TOLERANCE = 32;
		public const int TAGZONE = 300;
		/// <summary>
		/// Half-width of the square area inside the ropes that avatars may walk in.
		/// </summary>
		public const int RINGSIZE_WALK = 250;
		public const int RINGSIZE_COL = 265;
		public const int OUT_RINGSIZE_COL = 310;
		/// <summary>
		/// Half-sizes of the ring edge on X and Z that keeps avatars outside the ring off it;
		/// CheckSpot compares clipped points against them exactly.
		/// </summary>
		public const int OUT_RINGSIZE_WALK_X = 325;
		public const int OUT_RINGSIZE_WALK_Z = 342;
		/// <summary>
		/// Half-width of the fenced floor outside the ring.
		/// </summary>
		public const int OUT_FENCESIZE_WALK = 510;
		public const int OUT_FENCESIZE_COL = 525;

		private IInputDevice[] menu_inputDevices;
		public Rope[] ropes;

		public Texture2D tReady, tFight;
		public Arena arena;
		private SetupInfo setup;

		private Renderers.Renderer renderer;

		public List<Lifebar> lifebars = new List<Lifebar>();
		public List<Avatar> avatars = new List<Avatar>();
		public List<Player> players = new List<Player>();
		private List<WrestleState> states = new List<WrestleState>();
		/// <summary>
		/// States created during the frame; Update merges them into states, and TrackStates already
		/// counts them as owning their avatars.
		/// </summary>
		public List<WrestleState> nextStates = new List<WrestleState>();
		public List<IPopup> popups = new List<IPopup>();
		public List<Coin> coins = new List<Coin>();
		/// <summary>
		/// Seconds of pre-fight countdown; until it reaches zero, only players and the camera are
		/// updated.
		/// </summary>
		public float countdown = 3;

		private List<IUpdateable> updatables = new List<IUpdateable>();
		public List<IDrawable> drawables = new List<IDrawable>();
		private Vector3 targetPos = Vector3.Zero;

		private CollisionSample.DebugDraw debugDraw;
		public bool debug = false;
		public bool canLeaveRing = true;
		/// <summary>
		/// One flag per ring corner, set through SetTurnbuckle.
		/// </summary>
		public bool[] turnbuckles = new bool[4];

		public static Mockup Instance { get { return instance; } }
		private static Mockup instance;
		public bool paused { get; set; }

		public Game1 game;
		public Camera camera;
		public float totalGameTime = 0;
		public GameOverComponent gameOver;
		public float gameOverTimer = 0;
		public Texture2D pauseTexture;
		public int winningPlayer;

		public GameClock clock;

		private List<WrestleState> avatarStates = new List<WrestleState>();
		/// <summary>
		/// Avatar numbers already claimed this frame by a queued state or a new grapple.
		/// </summary>
		private List<int> ignoreAvNums = new List<int>();
		private Cue bgNoise = null;

		/// <summary>
		/// Stays false until the constructor has finished adding avatars, so TrackStates does
		/// nothing before then.
		/// </summary>
		private bool track = false;
		/// <summary>
		/// Set by DebugPause; once it is on, Update advances the match only on frames where A is
		/// newly pressed.
		/// </summary>
		private bool frameStepping;
		private bool doStep;

		public Mockup(Game1 g, SetupInfo in_setup)
		{
			WrestleState.debugStates = false;

			tReady = Game1.Instance.Content.Load<Texture2D>("gfx/ui_ready");
			// A pin left over from an earlier match is dropped before this one starts.
			if(Pin.Instance != null)
			{
				Pin.Instance = null;
			}
			tFight = Game1.Instance.Content.Load<Texture2D>("gfx/ui_fight");
			pauseTexture = Game1.Instance.Content.Load<Texture2D>("gfx/menu_pause");
			setup = in_setup;
			// The setup's time limit is multiplied by 60 before it goes to the clock.
			clock = new GameClock(this, setup.timeLimit * 60f);
			this.game = g;
			debugDraw = new CollisionSample.DebugDraw(g.GraphicsDevice);
			camera = new Camera(g.GraphicsDeviceManager);
			// Set before the arena, ropes and avatars are built, so any of them that read
			// Mockup.Instance see this match.
			instance = this;
			arena = new Arena(this, setup.stageIdx);
			// Four ropes, one per side, 268.734 units from the centre, each rotated a further
			// quarter turn about Y.
			ropes = new []{ new Rope(new Vector3(-268.734f, 0, 0), new Vector3(0, 0, 0)),
				new Rope(new Vector3(0, 0, 268.734f), new Vector3(0, MathHelper.PiOver2, 0)),
				new Rope(new Vector3(268.734f, 0, 0), new Vector3(0, MathHelper.Pi, 0)),
				new Rope(new Vector3(0, 0, -268.734f), new Vector3(0, -MathHelper.PiOver2, 0)),
			};

			Vector3[] startPositions = { new Vector3(-160, 0, -175), new Vector3(160, 0, -175), new Vector3(-180, 0, 175), new Vector3(180, 0, 175) };
			// Only joined slots get an avatar, so avatar numbers can differ from slot indices: if
			// slot 0 is empty, slot 1 becomes avatar 0.
			for(int i = 0; i < setup.matchSize; i++)
			{
				if(setup.joined[i])
				{
					Avatar av = AddAvatar(setup.players[i], setup.teams[i], startPositions[i]);
					av.model = new Renderers.XboxAvatarModel(setup.descriptions[i], setup.renderers[i]);
					av.model.xboxModel.Update(av);
					// Avatars starting on the positive-X side are turned to face -1.
					if(startPositions[i].X > 0)
					{
						av.SetDirection(-1);
					}
					av.PostProcess();

				}
			}

			//Spawn waiting tags
			if((setup.type == MatchType.TagTeam) && avatars.Count == 4)
			{
				// In a full four-avatar tag match, avatars 1 and 3 start as the waiting partners,
				// one on each side.
				new WaitingTag(avatars[1],RingSide.Left);
				new WaitingTag(avatars[3], RingSide.Right);
			}

			//Create renderer
			renderer = Renderers.Renderer.Generate(this);
			renderer.SetGroundTexture(arena.groundTexture);
			track = true;
		}

		public void SetTurnbuckle(int in_idx, bool in_state)
		{
			turnbuckles[in_idx] = in_state;
		}

		public void Init(IInputDevice[] in_devices)
		{
			menu_inputDevices = in_devices;
		}

		public void AddUpdatable(IUpdateable in_u)
		{
			updatables.Add(in_u);
		}
		public void AddDrawable(IDrawable in_d)
		{
			drawables.Add(in_d);
		}

		/// <summary>
		/// Creates the player, avatar and lifebar for one slot; in_p is a controller index, or -1
		/// for a computer player. Players and avatars are appended together, so the number given to
		/// the avatar equals its index in both lists. Health is the normal value scaled by the
		/// setup's life scale and cast to short. In a battle royale the team is replaced by the
		/// avatar's index, which gives every avatar its own team.
		/// </summary>
		public Avatar AddAvatar(int in_p, int in_team, Vector3 pos)
		{
			Player p = null;
			Attributes attr;
			if(in_p != -1)
			{
				p = new HumanPlayer((PlayerIndex)in_p);
				attr = Constants.playerDefaultAttr;
				attr.health = (short)(Constants.NORMAL_HEALTH * setup.lifeScale);
			}
			else
			{
				p = new AIPlayer();
				attr = Constants.aiDefaultAttr;
				attr.health = (short)(Constants.NORMAL_HEALTH * setup.lifeScale);
			}
			players.Add(p);
			if(setup.type == MatchType.BattleRoyale)
			{
				in_team = avatars.Count;
			}
			Avatar av = new Avatar(this, players.Count - 1, pos, attr);
			avatars.Add(av);
			Lifebar lb = new Lifebar(avatars[avatars.Count - 1], in_p != -1 ? setup.portraits[in_p] : null);
			lifebars.Add(lb);
			AddUpdatable(lb);
			avatarStates.Add(av.state);
			av.team = in_team;
			return av; 
		}

		/// <summary>
		/// Clamp a player's new position to the area it may walk in, inside or outside the ring.
		/// </summary>
		public void CheckSpot(bool in_outOfRing, Vector2 in_oldPos, ref Vector2 in_newPos)
		{
			if(!in_outOfRing)
			{
				in_newPos.X = MathHelper.Clamp(in_newPos.X, -RINGSIZE_WALK, RINGSIZE_WALK);
				in_newPos.Y = MathHelper.Clamp(in_newPos.Y, -RINGSIZE_WALK, RINGSIZE_WALK);
			}
			else
			{
				in_newPos.X = MathHelper.Clamp(in_newPos.X, -OUT_FENCESIZE_WALK, OUT_FENCESIZE_WALK);
				in_newPos.Y = MathHelper.Clamp(in_newPos.Y, -OUT_FENCESIZE_WALK, OUT_FENCESIZE_WALK);

				// The move from the old spot to the new one is clipped with Cohen–Sutherland; when
				// that reports a crossing, the clipped start point shows which ring edge was met.
				Vector2 start, end;
				if(Cohen.CohenSutherlandLineClipAndDraw(in_oldPos.X, in_oldPos.Y, in_newPos.X, in_newPos.Y, out start, out end))
				{
					Vector2 colPlane = Vector2.Zero;
					if(Math.Abs(start.Y) == OUT_RINGSIZE_WALK_Z)
					{
						if(start.Y < 0)
						{
							colPlane = new Vector2(0, -1);
						}
						else
						{
							colPlane = new Vector2(0, 1);
						}
					}
					// The X edge is tested second, so at a corner its normal wins.
					if(Math.Abs(start.X) == OUT_RINGSIZE_WALK_X)
					{
						if(start.X < 0)
						{
							colPlane = new Vector2(-1, 0);
						}
						else
						{
							colPlane = new Vector2(1, 0);
						}
					}
					// A coordinate is pinned to the edge only when motion along that normal's axis
					// is not outward: from (325, 0) with normal (1, 0), a step of -10 in X snaps X
					// back to 325, and zero motion also counts as not outward.
					Vector2 motion = in_newPos - in_oldPos;
					if(colPlane.X != 0 && Math.Sign(motion.X) != Math.Sign(colPlane.X))
					{
						in_newPos.X = Math.Sign(start.X) * OUT_RINGSIZE_WALK_X;
					}
					if(colPlane.Y != 0 && Math.Sign(motion.Y) != Math.Sign(colPlane.Y))
					{
						in_newPos.Y = Math.Sign(start.Y) * OUT_RINGSIZE_WALK_Z;
					}
				}
			}
		}

		/// <summary>
		/// Throws three coins from 50 units above the avatar; each rises at 400 with a random
		/// sideways speed between -100 and 100 on X and Z.
		/// </summary>
		public void SpawnCoins(Avatar in_av)
		{
			for(int i = 0; i < 3; i++)
			{
				Vector3 vel = new Vector3(MyRandom.NextDouble() * 200 - 100, 400, MyRandom.NextDouble() * 200 - 100);
				coins.Add(new Coin(this, in_av, in_av.position + Vector3.Up * 50, vel));
			}
		}

		/// <summary>
		/// Consistency check: every avatar must be owned by exactly one unfinished state across
		/// states and nextStates, or an exception is thrown. Indexes below zero in a state's avatar
		/// list are skipped.
		/// </summary>
		public void TrackStates()
		{
			if(!track)
				return;
			int[] stateCounts = new int[avatars.Count];
			foreach(WrestleState state in states)
			{
				if(!state.finished)
				{
					foreach(int idx in state.Avatars())
					{
						if(idx >= 0) stateCounts[idx]++;
					}
				}
			}
			foreach(WrestleState state in nextStates)
			{
				if(!state.finished)
				{
					foreach(int idx in state.Avatars())
					{
						if(idx >= 0) stateCounts[idx]++;
					}
				}
			}
			for(int i = 0; i < stateCounts.Length; i++)
			{
				if(stateCounts[i] == 0)
				{
					throw new Exception("Avatar " + i + " has no state!");
				}
				else if(stateCounts[i] > 1)
				{
					throw new Exception("Avatar " + i + " has too many states!");
				}
			}
		}

		/// <summary>
		/// Returns the absolute gap on each axis, not a length: avatars at (0,0,0) and (30,0,-40)
		/// give (30,0,40).
		/// </summary>
		public static Vector3 Distance(Avatar a, Avatar b)
		{
			var diff = Vector3.Subtract(a.position, b.position);
			diff.X = Math.Abs(diff.X);
			diff.Y = Math.Abs(diff.Y);
			diff.Z = Math.Abs(diff.Z);

			return diff;
		}


		/// <summary>
		/// Starts grapples for computer-controlled avatars in a normal state. An enemy is seized
		/// when it is within 50 units, on another team, neither avatar is eliminated, and both have
		/// animation types below CANNOT_GRAPPLE. Avatars already in queued states are skipped. The
		/// avatar with the smaller X is passed first to Grappling, with a random direction of 0 or
		/// 1, and the grapple goes out as an interrupt for avj. Both grapplers' numbers then join
		/// the ignore list, which ends the search for avi.
		/// </summary>
		private void DetectGrapples()
		{
			ignoreAvNums.Clear();
			foreach(WrestleState state in nextStates)
			{
				foreach(int i in state.Avatars())
				{
					if(!ignoreAvNums.Contains(i))
						ignoreAvNums.Add(i);
				}
			}
			for(int i = 0; i < avatars.Count; i++)
			{
				Avatar avi = avatars[i];
				if(avi == null)
					continue;
				if(!avi.state.IsNormal)
					continue;

				if(avi.Player is HumanPlayer)
					continue;
				for(int j = 0; j < avatars.Count; j++)
				{
					if(ignoreAvNums.Contains(i))
						break;
					if(!ignoreAvNums.Contains(j))
					{
						Avatar avj = avatars[j];
						if(avj == null)
						{
							continue;
						}

						if(avi == avj)
							continue;

						if(avi.team == avj.team)
							continue;

						if(!avj.eliminated && !avi.eliminated && avj.AnimationType < AnimationType.CANNOT_GRAPPLE && avi.AnimationType < AnimationType.CANNOT_GRAPPLE)
						{
							if(Vector3.Distance(avi.position, avj.position) < 50)
							{
								int dir = MyRandom.Next(2);
								Grappling g;
								if(avi.position.X <= avj.position.X)
								{
									g = new Grappling(avi, avj, dir);
								}
								else
								{
									g = new Grappling(avj, avi, dir);
								}
								EventManager.TriggerInterrupt(g, avj);
								if(!ignoreAvNums.Contains(avi.avatarNum))
									ignoreAvNums.Add(avi.avatarNum);
								if(!ignoreAvNums.Contains(avj.avatarNum))
									ignoreAvNums.Add(avj.avatarNum);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Switches the scene to the post-fight menu, stops the arena noise at once if it is
		/// playing, and calls EventManager.ClearAll.
		/// </summary>
		public void Exit()
		{
			Game1.scene = new Menus.Menu_PostFight(this);
			if(bgNoise != null)
			{
				if(bgNoise.IsPlaying)
				{
					bgNoise.Stop(AudioStopOptions.Immediate);
				}
			}
			EventManager.ClearAll();
		}

		public void DebugPause()
		{
			frameStepping = true;
		}

		/// <summary>
		/// Counts the distinct teams that still have a non-eliminated avatar; with one or none left
		/// the match ends and in_pinner is the winner. In a four-avatar battle royale, this happens
		/// once three are eliminated.
		/// </summary>
		public bool CheckGameOver(Avatar in_pinner)
		{
			List<int> teams = new List<int>();

			foreach(Avatar av in avatars)
			{
				if(!teams.Contains(av.team) && !av.eliminated)
					teams.Add(av.team);
			}
			//Attacker won
			if(teams.Count <= 1)
			{ 
				gameOver = new GameOverComponent(this);
				gameOver.winner = in_pinner;
				return true;
			}
			return false;
		}

		public override void Update()
		{
			// The arena's background sound is started on the first update only.
			if(bgNoise == null)
				bgNoise = AudioManager.Play(arena.bgSound);
			// State debugging stays off while the constructor builds avatars and is turned on once
			// frames run.
			WrestleState.debugStates = true;
			if(gameOver != null)
			{
				gameOver.Update();
				// Once the time limit has expired, only the game-over screen is updated.
				if(gameOver.state == GameOverComponent.State.TimeLimit)
					return;
			}
			doStep = false;
			for(int i = 0; i < menu_inputDevices.Length; i++)
			{
				IInputDevice input = menu_inputDevices[i];
				if(input != null)
				{
					input.Update();
					if(frameStepping)
					{
						if(input.NewPress(Input.A))
						{
							doStep = true;
						}
					}
					if(paused)
					{
						if(input.NewPress(Input.A))
						{
							Exit();
						}
					}
					// START toggles pause and returns at once, so later devices and the rest of
					// the frame wait until the next update.
					if(input.NewPress(Input.START))
					{
						paused = !paused;
						return;
					}
				}
			}

			// Players are updated even while paused, frame stepping or counting down.
			for(int i = 0; i < players.Count; i++)
			{
				Player p = players[i];
				if(p != null)
				{
					p.Update();
				}
			}

			if(frameStepping && !doStep)
				return;
			if(paused)
				return;
			
			if(countdown > 0)
			{
				camera.Update(this);
				// The bell sounds on the frame the countdown crosses zero; play begins on the next
				// update.
				countdown -= Time.fixedDeltaTime;
				if(countdown <= 0)
				{
					AudioManager.Play(Sounds.Bell_Start);
				}
				return;
			}


			foreach(IUpdateable updatable in updatables)
			{
				updatable.Update();
			}

			foreach(Rope rope in ropes)
			{
				rope.Update();
			}
			foreach(Avatar av in avatars)
			{
				av.PreProcess();
			}

			// Hit records are reset each frame before any state runs.
			Attacking.ClearHitList();
			//Detect grapples
			DetectGrapples();

			// First pass: states active since an earlier frame prepare their step. PreProcess must
			// leave avatar positions untouched, because movement is applied later through
			// postInfo; any change throws.
			foreach(WrestleState state in states)
			{
				if(state != null && !state.finished)
				{
					state.UpdateAnimation();
					state.PreProcess();
					state.preproccessed = true;
					foreach(int aIdx in state.Avatars())
					{
						if(aIdx != -1)
						{
							Avatar av = avatars[aIdx];
							if(av.position != av.prevPosition)
							{
								throw new Exception("hm shouldnt have changed anything here.");
							}
						}
					}
				}
			}
			// States queued so far join the active list after the first pass.
			states.AddRange(nextStates);
			nextStates.Clear();
			
			// Second pass: the loop rereads states.Count, so states queued while it runs are
			// appended and handled later in this same loop.
			for(int i = 0; i < states.Count; i++)
			{
				WrestleState state = states[i];
				if(state != null && !state.finished)
				{
					// Newly merged states missed the first pass, so they are prepared here before
					// their avatars' pending changes are applied.
					if(!state.preproccessed || state.justAdded)
					{	
						state.UpdateAnimation();
						state.PreProcess();
						state.preproccessed = true;
					}
					foreach(int aIdx in state.Avatars())
					{
						if(aIdx != -1)
						{
							Avatar av = avatars[aIdx];
							// Changes pending in postInfo are written to the avatar here, before
							// PostProcess and ring collision.
							av.postInfo.Apply(av);
						}
					}

					state.PostProcess();
					state.HandleRingCollision();

				}
				if(nextStates.Count > 0)
				{
					states.AddRange(nextStates);
					nextStates.Clear();
				}
			}
			camera.Update(this);
			// Third pass: flags are reset for the next frame and finished states are removed; i
			// steps back after each removal, and ownership is checked again.
			for(int i = 0; i < states.Count; i++)
			{
				WrestleState state = states[i];
				state.preproccessed = false;
				state.justAdded = false;
				if(state.finished)
				{
					states.Remove(state);
					i--;
					TrackStates();
				}
			}
			foreach(Avatar av in avatars)
			{
				av.PostProcess();
			}

			for(int i = 0; i < popups.Count; i++)
			{
				IPopup pop = popups[i];
				pop.Update();
				if(pop.Finished)
				{
					popups.Remove(pop);
					i--;
				}
			}

			// Coins flagged for deletion are removed without updating; i steps back so the next
			// coin is not skipped.
			for(int i = 0; i < coins.Count; i++)
			{
				Coin c = coins[i];
				if(c.delete)
				{
					coins.RemoveAt(i);
					i--;
				}
				else
				{
					c.Update();
				}
			}
			// Game time counts only frames that actually simulate, so pauses and the countdown are
			// left out.
			totalGameTime += Time.fixedDeltaTime;
		}

		public override void Render()
		{
			renderer.Render();
		}
	}
}

/*
 * Plays one AnimationType over a frame table shared by every instance and loaded from text files.
 * animTime is in seconds at 30 FPS, and the frame accessors turn it into an index into that table.
 * The first constructed instance loads the table through InitAnims. The owner calls Update each
 * tick with time already scaled by animSpeed. Update then loops the time or clamps it at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Audio;
using System.IO;


namespace AvatarWrestling
{
    public class MyAnimation
    {
        public float animSpeed = 1.0f;

        public const int AnimationFPS=30;

        
        /// <summary>
        /// Stays true for non-looping types once they finish, because Update clamps animTime at the
        /// end.
        /// </summary>
        public bool ended { get { return animTime >= AnimTimeLength; } }

        /// <summary>
        /// -1 means not connected; otherwise the seconds since the hit connected, advanced by
        /// Update. The Connected setter resets it to 0 or -1.
        /// </summary>
        public float _connected = - 1;
        public bool threwAttack;
        public bool justBlocked;
        public bool blocked;
        public bool Connected { get { return _connected >= 0; } set { _connected = (value == false) ? -1 : 0; } }

        public bool justHit;

        /// <summary>
        /// Only these types wrap in Update; all others hold the last frame.
        /// </summary>
        private bool looping { get {
                var t = type;
                return (t == AnimationType.Idle ||
                    t == AnimationType.MoveForward ||
                    t == AnimationType.MoveForward_Carry ||
                    t == AnimationType.MoveForwardHurt ||
                    t == AnimationType.Running ||
                    t == AnimationType.Pinned);
            } }

        /// <summary>
        /// Ranges from 0 to 1 for forward play; Pickup uses it to interpolate the lift.
        /// </summary>
        public float percentDone { get { return animTime / AnimTimeLength; } }
        
        public float animTime;  //seconds

        public AnimationType type;




        /// <summary>
        /// Seconds, e.g. 45 frames / 30 = 1.5 s. Throws if type has no entry in the table.
        /// </summary>
        public float AnimTimeLength { get { return animations[type].Length / (float)AnimationFPS; } }
        public int AnimFrameLength { get { return animations[type].Length; } }
        public int CurrFrame {
            get {
                // Truncated and clamped to [0, frames−1], e.g. animTime 0.5 → frame 15. Negative
                // time reads frame 0.
                return (int)MathHelper.Clamp(animTime * AnimationFPS, 0, AnimFrameLength - 1);
            } 
        set
            {
                animTime = (float)value / AnimationFPS;
            } }
        public int prevFrame = -1;
        public Vector3 Position { get { return animations[type][CurrFrame].position; } }
        public Sounds Sound { get { return animations[type][CurrFrame].sound; } }
        /// <summary>
        /// Indexed by the frame's mayaFrameIdx (file frame plus block offset), not by CurrFrame, so
        /// bounds must hold enough lines to cover every such index.
        /// </summary>
        public Rectangle Collision { get { return bounds[MayaFrameIdx]; } }
        public Vector3 Rotation { get { return animations[type][CurrFrame].rotation; } }
        public DamageType DamageType { get { return animations[type][CurrFrame].damageType; } }
        public Rectangle HitArea { get { return animations[type][CurrFrame].hitArea; } }
        public int MayaFrameIdx { get { return animations[type][CurrFrame].mayaFrameIdx; } }

        public static float SpriteScale = 0.425f;

        /// <summary>
        /// Assigned only after a full parse, so readers never see a partial table.
        /// </summary>
        private static Dictionary<AnimationType, Frame[]> animations; //key:animation type, value:frame of animation
        public static Dictionary<AnimationType, Rectangle> maxHitRanges;
        public static List<Rectangle> bounds;

        public MyAnimation(AnimationType type)
        {
            this.type = type;
            animTime = 0;
            
            if (animations == null) InitAnims();
        }

        //call only once!
        public static void InitAnims()
        {
            // Both are loaded in this one call.
            ReadAnimations("Content/newanimations.txt");
            ReadCollisions("Content/collisioninfo.txt");
        }

        /// <summary>
        /// Each line must hold four comma-separated ints, x,y,w,h; the list index is the
        /// mayaFrameIdx. Reading stops at end of file or at the first line without a comma.
        /// </summary>
        public static void ReadCollisions(string file)
        {
            bounds = new List<Rectangle>();

            var stream = TitleContainer.OpenStream(file);
            using (var sr = new StreamReader(stream))
            {
                string line = null;
                while(true)
                {
                    line = sr.ReadLine();
                    if (line == null) break;
                    string[] vals = line.Split(',');
                    if (vals.Length <= 1) break;

                    int[] arr = new int[4];
                    var j = 0;
                    for (; j < 4; j++)
                    {
                        arr[j] = int.Parse(vals[j]);
                    }
                    bounds.Add(new Rectangle(arr[0], arr[1], arr[2], arr[3]));
                }
            }
        }

        /// <summary>
        /// Each block is a header "Type, name = offset" followed by frame lines "index, key =
        /// value, …". A line without a comma ends the block. Frames get their damage type from
        /// where the type sits in the enum. Hit areas are unioned into maxHitRanges. A block that
        /// throws while parsing is added to neither dictionary; the catch reads one line and
        /// parsing goes on.
        /// </summary>
        public static void ReadAnimations(string file)
        { 
              
              maxHitRanges = new Dictionary<AnimationType, Rectangle>();
            Dictionary<AnimationType, Frame[]> anims = new Dictionary<AnimationType, Frame[]>(); 
            var stream = TitleContainer.OpenStream(file);
            using (var sr = new StreamReader(stream))
            {
                
                string line = null;
               
                int offset=0;

			    do {
                    List<Frame> frames=new List<Frame>();
                    try
                    {
                DamageType damageType=DamageType.None;
                line = sr.ReadLine();
                // A blank line jumps to the loop test. At end of file the null line makes Split
                // throw, and the catch then reads null again, ending the loop.
                if (line == "") continue;
                string[] tok0 = line.Split(',');

                AnimationType type = (AnimationType)Enum.Parse(typeof(AnimationType), tok0[0]);
                
                // Order matters: each later check overrides the earlier ones, so the enum must
                // list punches, then kicks, then drops, then Attack_CarryThrow and the throws.
                if (type >= AnimationType.PUNCHES) { damageType = DamageType.Punch; }
                if (type >= AnimationType.KICKS) { damageType = DamageType.Kick; }
                if (type >= AnimationType.DROPS) { damageType = DamageType.Drop; }
                if (type >= AnimationType.Attack_CarryThrow) { damageType = DamageType.Throw; }

                tok0 = tok0[1].Split(new string[] { " = " }, StringSplitOptions.None);
                // Added to each frame index to give mayaFrameIdx, e.g. offset 100 makes frame 3
                // read bounds[103].
                offset = int.Parse(tok0[1]);

                    do
                    {

                  
                    line = sr.ReadLine();
                    if (line == null) break;


                try
                {
                   
                    tok0 = line.Split(',');
                }
                catch
                {
                    break;
                }
                if (tok0.Length <= 1) break;;
                


                
                int repeat = 1;
                Vector3 rotation=Vector3.Zero,positionOff=Vector3.Zero;
                
                Sounds sound_=Sounds.Nothing;

                // Keys are matched case-insensitively; the value runs from after the key to the
                // end of the line.
                if (line.ToLower().Contains("sound"))
                {
                    string search = "sound = ";
                    var idx = line.ToLower().IndexOf(search) + search.Length;
                    string substr = line.Substring(idx);

                    sound_ = (Sounds)Enum.Parse(typeof(Sounds), substr,true);
                }

                if (line.ToLower().Contains("position"))
                {
                    string search = "position = ";
                    var idx = line.ToLower().IndexOf(search) + search.Length;
                    var substr = line.Substring(idx);
                    // Splits on ':' and parses the first three parts as x, y, z.
                    var vs = substr.Split(':');
                    float[] fvs = new float[3];
                    for (int i = 0; i < 3; i++)
                    {
                        fvs[i] = float.Parse(vs[i]);
                    }
                    positionOff = new Vector3(fvs[0], fvs[1], fvs[2]);
                }

                if (line.ToLower().Contains("rotate"))
                {
                    int[] rot = new int[3];

                    string search = "rotate = ";
                    var idx = line.ToLower().IndexOf(search) + search.Length;
                    var substr = line.Substring(idx);
                    var vs = substr.Split(':');
                    for (int i = 0; i < 3; i++)
                    {
                        rot[i] = int.Parse(vs[i]);
                    }
                    // Only Y is converted from degrees to radians (90 → π/2); X and Z keep their
                    // raw values.
                    rotation = new Vector3(rot[0], rot[1] / 180f * (float)Math.PI, rot[2]);
                }
                Rectangle hitarea = Rectangle.Empty;
                if (line.ToLower().Contains("hitarea"))
                {
                    int[] harea = new int[4];

                    int ctr=0;
                    // Finds the comma token holding the key, so the hit area may sit among other
                    // keys. Its four ':'-separated ints are x, y, w, h.
                    foreach (string s in tok0)
                    {
                        if (s.ToLower().Contains("hitarea"))
                        {
                            break;
                        }
                        ctr++;
                    }

                    string search = "hitarea = ";
                    
                    var idx = tok0[ctr].ToLower().IndexOf(search) + search.Length;
                    var substr = tok0[ctr].Substring(idx);
                    var vs = substr.Split(':');
                    for (int i = 0; i < 4; i++)
                    {
                        harea[i] = int.Parse(vs[i]);
                    }
                    hitarea = new Rectangle(harea[0], harea[1], harea[2], harea[3]);
                }

                int frameidx = int.Parse(tok0[0]);
                
                if (line.ToLower().Contains("repeat"))
                {
                    // Repeat and Length are both read from the second token, so they must come
                    // right after the frame index.
                    repeat = int.Parse(tok0[1].Split(new string[] { " = " }, StringSplitOptions.RemoveEmptyEntries)[1]);
                }
                // Repeat stores copies of the same frame, holding the pose one 1/30 s tick per
                // copy.
                for (int i = 0; i < repeat; i++)
                {
                    Frame f = new Frame();
                    f.frameNum = frameidx; f.mayaFrameIdx = frameidx + offset;f.damageType = damageType; f.hitArea = hitarea;
                    f.rotation = rotation; f.position = positionOff; f.sound = sound_;
                    frames.Add(f);
                }

                //if no repeat key specified in file line, we're filling to length

                int len=1;

                if (line.ToLower().Contains("length"))
                {
                    // Combining Repeat and Length throws, dropping the whole animation block.
                    if (repeat > 1) throw new Exception("frame has both length and repeats?");
                    len = int.Parse(tok0[1].Split(new string[] { " = " }, StringSplitOptions.RemoveEmptyEntries)[1]);
                    // Length adds len−1 frames with the next consecutive indices, keeping rotation
                    // but no hit area, position or sound.
                    for (int i = 1; i < len; i++)
                    {
                        Frame f = new Frame();
                        f.frameNum = frameidx+i; f.mayaFrameIdx = frameidx + i +offset; f.damageType = damageType; f.hitArea = Rectangle.Empty;
                        f.rotation = rotation;
                        frames.Add(f);
                    }
                } 
                    }while(tok0.Length >1);

                Rectangle maxhitarea = Rectangle.Empty;
                foreach (Frame f in frames)
                {
                    if (f.hitArea != Rectangle.Empty)
                    {
                        // Empty rectangles are skipped, so a type with no hit areas stores
                        // Rectangle.Empty.
                        if (maxhitarea == Rectangle.Empty) maxhitarea = f.hitArea;
                        else maxhitarea = Rectangle.Union(maxhitarea, f.hitArea);
                    }
                }

                // A duplicate type name throws here and lands in the catch, so the earlier block
                // is kept.
                maxHitRanges.Add(type,maxhitarea);

                    anims.Add(type, frames.ToArray());

                }
                catch
                    {
                            line=sr.ReadLine();
                    }
                    
			    } while (line != null);

            }

           
            animations = anims;
            

        }

        /// <summary>
        /// Formats a frame in the input syntax. The first field is the start of a run when f is its
        /// last frame, e.g. frameNum 12 with length 4 gives 9.
        /// </summary>
        private static string MakeOutputString(Frame f,int repeats,int length)
        {
            string str="";
            str += string.Format("{0}, ", f.frameNum - (length - 1));
            if (repeats > 1) str += string.Format("Repeat = {0}, ", repeats);
            if (length > 1) str += string.Format("Length = {0}, ", length);
            if (f.hitArea != Rectangle.Empty)
            {
                str += string.Format("HitArea = {0}{1}", Constants.BOB_NonEmpty.Center, Constants.BOB_NonEmpty.HalfExtent);
            }
            str += "\n";
            return str;
        }

        /// <summary>
        /// Writes an outline of the frame dictionary to the console
        /// </summary>
        public static void WriteAnimations(Dictionary<AnimationType,Frame[]> animations)
        {
            // Each type prints a line with its name and first mayaFrameIdx, then a blank line. In
            // between, the counters track runs of consecutive frame numbers (ctCt) and of repeated
            // frames (repeatCt), and a hit area on either frame resets both.
            if (animations == null) return;
            


            foreach (KeyValuePair<AnimationType, Frame[]> pair in animations)
            {
                int repeatCt = 1;
                bool printed = false;
                Frame prev = null;
                int ctCt = 1;
                foreach (Frame f in pair.Value)
                {
                    if (prev == null)
                    {
                        Console.WriteLine(pair.Key +", Frame = " +f.mayaFrameIdx);
                        prev = f;
                    }
                    else
                    {
                        bool notEmptyHit = f.hitArea != Rectangle.Empty || prev.hitArea != Rectangle.Empty;
                        if (notEmptyHit || (prev != null && f.frameNum != prev.frameNum))
                        {
                            if (!notEmptyHit)
                            {
                                if (f.frameNum == prev.frameNum + 1)
                                {
                                    if (repeatCt <= 1)
                                    {
                                        ctCt++; prev = f; printed = false;continue;
                                    }
                                }
                            }

                            repeatCt = 1;
                            ctCt = 1;
                            printed = true;
                        }
                        else
                        {
                            if (ctCt > 1)
                            {
                                ctCt = 1;
                                repeatCt--;
                            }
                            repeatCt++;
                            printed = false;
                        }

                       
                        
                        prev = f;
                    }
                }
                if (!printed && prev != null)
                {
                    repeatCt = 1;
                }
                Console.WriteLine("");
            }

        }

       

       

        public bool Update(float elapsedTime)
        {
            
            // Saved before advancing, so callers can detect a frame change.
            prevFrame = CurrFrame;

            if (_connected >= 0) _connected += elapsedTime;

            // elapsedTime may be negative (reverse walking in Carrying); looping types wrap it by
            // one length.
            animTime += elapsedTime;
            if (animTime < 0 && looping) animTime += AnimTimeLength;



            if (animTime >= this.AnimTimeLength)
            {


                // A loop restarts at 0 and drops any overshoot; other types clamp so ended stays
                // true.
                if (looping)
                {
                    animTime = 0;
                }
                else
                {
                    animTime = AnimTimeLength;
                }
            }


            return true;
        }
    }


    
}

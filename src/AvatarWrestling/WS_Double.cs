/*
 * Base for states that control two avatars at once. The constructor first raises interrupts so the
 * avatars' current states can abort it. Otherwise SetAvatars finishes each avatar's previous state
 * and makes this state current. Each tick, HandleRingCollision applies one shared correction to
 * both avatars. UpdateAnimation either starts a queued animation for each avatar or advances its
 * current one.
 */
using Microsoft.Xna.Framework;
using System;

namespace AvatarWrestling
{
    public class WS_Double : WrestleState
    {
        /// <summary>
        /// Index in avatars of the given avatar number, or -1 if absent.
        /// </summary>
        public int FindByAvatarNum(int in_avNum)
        {
            for (int i = 0; i < avatars.Length; i++)
            {
                if (avatars[i] != null && avatars[i].avatarNum == in_avNum) return i;
            }
            return -1;
        }

        protected AnimationType[] anims;
        protected Avatar[] avatars;
        public int[] avatarNums { get; private set; }

        /// <summary>
        /// Takes control of two Avatars
        /// </summary>
        public WS_Double(Avatar in_avatar1,Avatar in_avatar2)
        {
            // Marks the outermost state under construction. States made inside its interrupts
            // count toward statesMade, which must be back to 0 when this one completes.
            if (firstState == null)
                firstState = this;

            Game1.Log("new " + this + " " + in_avatar1.avatarNum+","+in_avatar2.avatarNum);
            
            if (debugStates)
                statesMade += 2;

            if (in_avatar1 == null || in_avatar2 == null) 
                throw new Exception("wsdouble with null avatars"); 
            
            checkRingCollision = true;
            wsDouble = this;


            
            
            // Handlers may call Abort on this state, as Throw_NoInterrupt does. aborted is then
            // set, and derived constructors must check it and return.
            if (Helpers.CallInterrupt(this))
            {
                EventManager.TriggerInterrupt(this, in_avatar1);
                EventManager.TriggerInterrupt(this, in_avatar2);
                if (aborted)
                {
                    Game1.Log("ABORT!\n");
                    if (debugStates)
                        statesMade -= 2;
                    if (this == firstState)
                        firstState = null;
                    return;
                }
            }


            SetAvatars(in_avatar1 == null ? -1 : in_avatar1.avatarNum, in_avatar2 == null ? -1 : in_avatar2.avatarNum);

            if (this == firstState)
            {
                if (statesMade != 0) throw new Exception("uhoh");
                Game1.Log("\n");
                firstState = null;
            }

        }

        /// <summary>
        /// Replaces the pending animation per avatar slot; returns this for chaining.
        /// </summary>
        public WS_Double SetAnimations(params AnimationType[] in_anims)
        {
            anims = in_anims;
            return this;
        }
        public void SetAnimation(AnimationType in_anim, int in_animIdx)
        {
            // Created lazily with one slot per avatar.
            if (anims == null) anims = new AnimationType[2];
                
            anims[in_animIdx] = in_anim;
        }

        public override void SetFinished()
        {
            Game1.Log(" old " + this + "," + avatarNums[0]+","+avatarNums[1]);
            base.SetFinished();
        }
        public WS_Double SetAvatars(int in_a1, int in_a2)
        {
            // Avatar numbers index Game.avatars directly.
            avatarNums = new int[2] { in_a1, in_a2 };
            avatars = new Avatar[avatarNums.Length];

            for (int i = 0; i < avatarNums.Length; i++)
            {
                var a = Game.avatars[avatarNums[i]];
                avatars[i] = a;

                
                var game = a.game;

                // Finishes the avatar's previous state unless it is this one, so the finish
                // handlers of that state run.
                if(this != a.state && a.state != null)a.state.SetFinished();
                a.OnStateChange();

                // Both avatars share the same game, so this check keeps the state queued only
                // once.
                if(!game.nextStates.Contains(this))game.nextStates.Add(this);
                a.state=this;
            }

            return this;
        }

        public override void HandleRingCollision()
        {
            // Computes one correction, diff, and subtracts it from both avatars so they stay
            // together. diff is assigned rather than summed, so the later avatar in the array wins
            // on each axis.
            if (!checkRingCollision) return;

            Vector3 diff = Vector3.Zero;
            
            bool offOfRing = false; 
            foreach (Avatar a in avatars) { if (a.outOfRing) offOfRing = true; }
            if (offOfRing)
            {
                foreach (Avatar a in avatars)
                {

                    // A 64-deep band around the avatar's depth, as wide as its collision
                    // rectangle, intersected with the ring square.
                    int posZ = (int)(a.position.Z - 32); 
                    
                    Rectangle ropeRec = new Rectangle(a.CollisionRect.Left, posZ, a.CollisionRect.Width, 64);

                    Rectangle ringRec = new Rectangle(-Constants.RING_SIZE, -Constants.RING_SIZE, Constants.RING_SIZE * 2, Constants.RING_SIZE * 2);

                    var overlap = Rectangle.Intersect(ropeRec, ringRec);

                    if (a.position.Y < Constants.ROPE_HEIGHT)
                    {
                        //not too high up
                        if (overlap.Left < 0) diff.X = overlap.Width;
                        // Below rope height, overlap starting left of center sets diff.X to its
                        // width, and the subtraction moves both avatars that far toward −X. The
                        // right side is mirrored.
                        if (overlap.Left > 0) diff.X = -overlap.Width;
                    }

                    // Overshoot past the outer fence becomes diff.X, so the subtraction pulls back
                    // to the fence.
                    if (a.CollisionRect.Left < -Mockup.OUT_FENCESIZE_COL) diff.X = a.CollisionRect.Left + Mockup.OUT_FENCESIZE_COL;
                    if (a.CollisionRect.Right > Mockup.OUT_FENCESIZE_COL) diff.X = a.CollisionRect.Right - Mockup.OUT_FENCESIZE_COL;
                    if (diff.X != 0 && diff.Z != 0)
                    {
                        if (Math.Abs(diff.X) < Math.Abs(diff.Z))
                        {
                            diff.Z = 0;
                        }
                        else if (Math.Abs(diff.Z) < Math.Abs(diff.X))
                        {
                            diff.X = 0;
                        }
                    }
                }
            }
            else
            {
                foreach (Avatar a in avatars)  //NOT OUT OF RING
                {
                    // Inside the ring, overshoot past RINGSIZE_COL on X or on the ±32 depth band
                    // is pulled back, e.g. Right 10 past the edge gives diff.X 10 and both move
                    // −10.
                    float backZ = a.position.Z - 32, frontZ = a.position.Z + 32;
                    if (a.CollisionRect.Left < -Mockup.RINGSIZE_COL) { diff.X = a.CollisionRect.Left + Mockup.RINGSIZE_COL; }
                    if (a.CollisionRect.Right > Mockup.RINGSIZE_COL) { diff.X = a.CollisionRect.Right - Mockup.RINGSIZE_COL; }
                    if (backZ < -Mockup.RINGSIZE_COL) { diff.Z = (backZ + Mockup.RINGSIZE_COL); }
                    if (frontZ > Mockup.RINGSIZE_COL) { diff.Z = frontZ - Mockup.RINGSIZE_COL; }
                }
            }

            foreach (Avatar avatar in avatars)
            {
                if (avatar != null) avatar.position -= diff;
            }
        }



        public override void UpdateAnimation()
        {
            for (int i = 0; i < avatars.Length; i++)
            {
                Avatar a = avatars[i];
                if (a != null)
                {
                    // Default means nothing is queued, so time advances scaled by animSpeed. A
                    // queued type is started instead, without advancing on that tick.
                    if (anims[i] == AnimationType.Default)
                    {
                        a.animation.Update(Time.fixedDeltaTime * a.animation.animSpeed);
                    }
                    else
                    {
                        a.PlayAnimation(anims[i]);
                    }
                    // Each queued animation is used once.
                    anims[i] = AnimationType.Default;
                }
            }


        }
    }
}

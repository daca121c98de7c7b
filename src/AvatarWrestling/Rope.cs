/*
 * Drives one ring rope's animation. Play starts or restarts it and plays a bounce sound. Update
 * advances it by the fixed step until the animation length is reached, then rewinds it.
 */
namespace AvatarWrestling
{
    public class Rope
    {
        public Transform transform;
        public RopeModel model;

        public bool playing;
        public float timer;
        private float endTime;

        public Rope(Microsoft.Xna.Framework.Vector3 in_pos, Microsoft.Xna.Framework.Vector3 in_rot)
        {
            transform = new Transform();
            transform.position = in_pos;
            transform.rotation = in_rot;

            model = new RopeModel(this);
            endTime = model.GetAnimationLength();
            model.Update(0);
        }

        public void Play(RopeAnim in_anim)
        {
            if (playing)
                model.Rewind();
            playing = true;
            switch (in_anim)
            {
                default:
                    timer = 0;
                    break;
                case RopeAnim.Vibrate:
                    // Vibrate skips the first half. The model is advanced by timer below, so with
                    // a length of 2 it starts at 1 and stops after one more second.
                    timer = endTime / 2;
                    break;
            }
            model.Update(timer);
            AudioManager.Play(Sounds.Rope_Bounce);
        }

        public void Update()
        {
            if (playing)
            {
                timer += Time.fixedDeltaTime;
                model.Update(Time.fixedDeltaTime);
            }
            if (timer >= endTime)
            {
                playing = false;
                model.Rewind();
            }
        }
    }
}

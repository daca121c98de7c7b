/*
 * Keeps a meter between 0 and 1 that an avatar fills with fresh face-button presses and that
 * drains over time. Update is meant to run once per step, and each call copies the meter into a
 * Popup_Mash that the constructor adds to the game's popups.
 */
using Microsoft.Xna.Framework;

namespace AvatarWrestling
{
    public class ButtonMasher
    {
        float perPush = 0.2f;
        float FALLOFF = 1f;
        float METER_MAX = 1f;
        public float meter { get; private set; }
        Avatar avatar;

        public Popup_Mash popup;
        public bool completed = false;

        public ButtonMasher(Avatar in_avatar, float in_perPush, Vector3 in_popPos)
        {
            perPush = in_perPush;
            avatar = in_avatar;
            popup = new Popup_Mash(in_avatar.avatarNum);
            avatar.game.popups.Add(popup);
            popup.position = in_popPos;
        }

        public void Update()
        {
            // Completion is noticed one call after the clamp pins the meter at 1. At max the drain
            // is skipped, so a full meter stays full and completed stays set.
            if (meter == METER_MAX)
            {
                completed = true;
            }
            else
            {
                // lose some meter over time
                meter -= FALLOFF * Time.fixedDeltaTime;
            }

            // Mash with any face button.
            for (int button = Input.A; button <= Input.Y; button++)
            {
                if (avatar.Input.NewPress(button))
                    meter += perPush;
            }

            // clamp meter
            meter = MathHelper.Clamp(meter, 0, METER_MAX);

            // display stuff
            popup.meter = meter;
        }
    }
}

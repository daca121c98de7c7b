/*
 * Drives test gamepads through SDL2's virtual joystick API. Attach creates and opens each pad and
 * registers a controller mapping for it. Set, Stick and ReleaseAll then change buttons and
 * left-stick axes, each followed by SDL_JoystickUpdate so the new state is seen on the next read.
 * Pad handles live in a shared static array indexed by pad number, so Attach must run first.
 */
using System;
using System.Runtime.InteropServices;

namespace AvatarWrestling.Tests
{
    /// <summary>
    /// Virtual gamepads through SDL's virtual joystick, attached before the game starts so
    /// MonoGame's GamePad reports them as PlayerIndex One to Four.
    /// </summary>
    public static class VirtualPad
    {
        const string SDL = "libSDL2-2.0.so.0";
        [DllImport(SDL)] static extern int SDL_InitSubSystem(uint flags);
        [DllImport(SDL)] static extern int SDL_JoystickAttachVirtual(int type, int naxes, int nbuttons, int nhats);
        [DllImport(SDL)] static extern Guid SDL_JoystickGetDeviceGUID(int index);
        [DllImport(SDL)] static extern void SDL_JoystickGetGUIDString(Guid guid, byte[] buf, int size);
        [DllImport(SDL)] static extern int SDL_GameControllerAddMapping(string mapping);
        [DllImport(SDL)] static extern IntPtr SDL_JoystickOpen(int index);
        [DllImport(SDL)] static extern int SDL_JoystickSetVirtualButton(IntPtr joystick, int button, byte value);
        [DllImport(SDL)] static extern int SDL_JoystickSetVirtualAxis(IntPtr joystick, int axis, short value);
        [DllImport(SDL)] static extern void SDL_JoystickUpdate();

        /// <summary>
        /// These numbers match the b-indices in the mapping string Attach registers: A is b0 and
        /// Start is b6.
        /// </summary>
        public const int A = 0, B = 1, X = 2, Y = 3, Back = 4, Start = 6,
            LB = 9, RB = 10, Up = 11, Down = 12, Left = 13, Right = 14;

        static IntPtr[] pads = new IntPtr[0];

        public static void Attach(int count)
        {
            SDL_InitSubSystem(0x200 | 0x2000);
            pads = new IntPtr[count];
            for (int i = 0; i < count; i++)
            {
                // Six axes and fifteen buttons match the mapping, which uses axes a0 to a5 and
                // buttons b0 to b14.
                int idx = SDL_JoystickAttachVirtual(2, 6, 15, 1);
                byte[] buf = new byte[64];
                // The device's GUID string keys the controller mapping below, and the trailing
                // NULs of the 64-byte buffer are trimmed off.
                SDL_JoystickGetGUIDString(SDL_JoystickGetDeviceGUID(idx), buf, buf.Length);
                string guid = System.Text.Encoding.ASCII.GetString(buf).TrimEnd('\0');
                SDL_GameControllerAddMapping(guid + ",Virtual Pad,a:b0,b:b1,x:b2,y:b3,back:b4,guide:b5,start:b6,leftstick:b7,rightstick:b8,leftshoulder:b9,rightshoulder:b10,dpup:b11,dpdown:b12,dpleft:b13,dpright:b14,leftx:a0,lefty:a1,rightx:a2,righty:a3,lefttrigger:a4,righttrigger:a5,");
                pads[i] = SDL_JoystickOpen(idx);
            }
        }

        public static void Set(int pad, int button, bool down)
        {
            SDL_JoystickSetVirtualButton(pads[pad], button, (byte)(down ? 1 : 0));
            SDL_JoystickUpdate();
        }

        /// <summary>
        /// The left stick, x and y from -1 to 1 (y up).
        /// </summary>
        public static void Stick(int pad, float x, float y)
        {
            SDL_JoystickSetVirtualAxis(pads[pad], 0, (short)(x * 32767));
            // The axis is negated because the caller's y points up, so y = 1 becomes -32767 and x
            // = 1 becomes 32767.
            SDL_JoystickSetVirtualAxis(pads[pad], 1, (short)(-y * 32767));
            SDL_JoystickUpdate();
        }

        public static void ReleaseAll()
        {
            for (int p = 0; p < pads.Length; p++)
            {
                // Fifteen is the button count each pad gets in Attach.
                for (int b = 0; b < 15; b++)
                    Set(p, b, false);
                Stick(p, 0, 0);
            }
        }
    }
}

/*
 * Declares EXEC_FUNC, a parameterless void delegate in the Menus namespace.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Menus
{
    public delegate void EXEC_FUNC();
}

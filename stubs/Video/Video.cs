/*
 * Stand-in for XNA's Microsoft.Xna.Framework.Media.Video, whose DesktopGL version in MonoGame
 * throws NotImplementedException. It plays nothing: it only carries the size and length read
 * from the .xnb by VideoReader, and the GraphicsDevice that VideoPlayer makes its blank frame on.
 */
using System;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework.Media
{
    public sealed class Video
    {
        public int Width { get; internal set; }

        public int Height { get; internal set; }

        public TimeSpan Duration { get; internal set; }

        internal GraphicsDevice GraphicsDevice { get; set; }
    }
}

/*
 * Stand-in for XNA's Microsoft.Xna.Framework.Media.VideoPlayer, whose DesktopGL version in
 * MonoGame throws NotImplementedException. It plays no picture and no sound: Play starts a
 * clock, and State reads Playing until Stop is called or the video's Duration has run.
 * GetTexture gives one blank black frame of the video's size.
 */
using System;
using System.Diagnostics;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework.Media
{
    public sealed class VideoPlayer : IDisposable
    {
        private Video video;
        private Texture2D frame;
        private bool playing;
        private readonly Stopwatch clock = new Stopwatch();

        public float Volume { get; set; } = 1f;

        public MediaState State
        {
            get
            {
                if (playing && clock.Elapsed >= video.Duration)
                {
                    Stop();
                }
                return playing ? MediaState.Playing : MediaState.Stopped;
            }
        }

        public void Play(Video in_video)
        {
            if (in_video == null)
            {
                throw new ArgumentNullException("in_video");
            }
            if (frame != null && (frame.Width != in_video.Width || frame.Height != in_video.Height))
            {
                frame.Dispose();
                frame = null;
            }
            video = in_video;
            playing = true;
            clock.Restart();
        }

        public void Stop()
        {
            playing = false;
            clock.Reset();
        }

        public Texture2D GetTexture()
        {
            if (video == null)
            {
                throw new InvalidOperationException("No video has been played.");
            }
            if (frame == null)
            {
                frame = new Texture2D(video.GraphicsDevice, video.Width, video.Height);
                Color[] pixels = new Color[video.Width * video.Height];
                for (int i = 0; i < pixels.Length; i++)
                {
                    pixels[i] = Color.Black;
                }
                frame.SetData(pixels);
            }
            return frame;
        }

        public void Dispose()
        {
            Stop();
            if (frame != null)
            {
                frame.Dispose();
                frame = null;
            }
        }
    }
}

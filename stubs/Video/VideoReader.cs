/*
 * Stand-in for XNA's reader of Video content. It reads the stand-in Video from an .xnb that
 * names "Microsoft.Xna.Framework.Content.VideoReader, AvatarWrestling": the width, the height
 * and the duration in milliseconds, each an Int32. It keeps the content manager's
 * GraphicsDevice on the Video.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;

namespace Microsoft.Xna.Framework.Content
{
    public class VideoReader : ContentTypeReader<Video>
    {
        protected override Video Read(ContentReader input, Video existingInstance)
        {
            Video video = existingInstance ?? new Video();
            video.Width = input.ReadInt32();
            video.Height = input.ReadInt32();
            video.Duration = TimeSpan.FromMilliseconds(input.ReadInt32());

            IGraphicsDeviceService graphics = (IGraphicsDeviceService)input.ContentManager.ServiceProvider.GetService(typeof(IGraphicsDeviceService));
            if (graphics != null)
            {
                video.GraphicsDevice = graphics.GraphicsDevice;
            }
            return video;
        }
    }
}

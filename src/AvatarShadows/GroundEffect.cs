/*
 * Typed wrapper around a custom ground shader. The constructor looks up the World, View,
 * Projection, Texture and ShadowTexture parameters once by name. Each property then reads or
 * writes its cached parameter, so per-frame sets need no name lookup. Implementing IEffectMatrices
 * lets code that sets camera matrices generically drive this effect as well.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace AvatarShadows
{
    public class GroundEffect : IEffectMatrices
    {
        public Effect BaseEffect { get; private set; }

        EffectParameter world;
        EffectParameter view;
        EffectParameter projection;
        EffectParameter texture;
        EffectParameter shadow;
       
        public Matrix World
        {
            get { return world.GetValueMatrix(); }
            set { world.SetValue(value); }
        }

        public Matrix View
        {
            get { return view.GetValueMatrix(); }
            set { view.SetValue(value); }
        }

        public Matrix Projection
        {
            get { return projection.GetValueMatrix(); }
            set { projection.SetValue(value); }
        }

        public Texture2D Texture
        {
            get { return texture.GetValueTexture2D(); }
            set { texture.SetValue(value); }
        }

        public Texture2D Shadow
        {
            get { return shadow.GetValueTexture2D(); }
            set { shadow.SetValue(value); }
        }

        public GroundEffect(Effect effect)
        {
            BaseEffect = effect;

            world = effect.Parameters["World"];
            view = effect.Parameters["View"];
            projection = effect.Parameters["Projection"];
            texture = effect.Parameters["Texture"];
            shadow = effect.Parameters["ShadowTexture"];
        }
    }
}

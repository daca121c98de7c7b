//-----------------------------------------------------------------------------
// GroundEffect.fx
//
// Draws the ring floor with the avatars' shadows baked into it.
//
// Parameters (looked up by name in AvatarShadows.GroundEffect):
//   World, View, Projection  float4x4   the floor quad's transforms
//   Texture                  texture2D  the arena's canvas texture
//   ShadowTexture            texture2D  screen-sized render target holding the
//                                       avatars' flattened silhouettes in alpha,
//                                       drawn with the same View and Projection
//
// Technique "Ground", one pass:
//   The vertex shader transforms the floor vertex by World * View * Projection
//   and passes on its texture coordinate and its clip-space position. The
//   pixel shader samples the canvas, turns the clip-space position into the
//   pixel's screen coordinate (0..1, top left at 0,0) and reads ShadowTexture
//   there. The canvas colour is darkened by ShadowStrength times that alpha:
//   alpha 0 leaves the floor as it is, alpha 1 halves its colour. The canvas
//   alpha is passed through.
//
// Vertex input: POSITION0 and TEXCOORD0, so VertexPositionTexture and
// VertexPositionColorTexture (whose colour is not used) both draw with it.
//
// The canvas sampler takes the device's sampler state 0 (the renderer sets
// LinearWrap). The shadow sampler brings its own clamped, linear state for
// slot 1, so a pixel at the screen's edge never reads the opposite edge.
//
// SurfaceFormat.Alpha8 render targets are created as SurfaceFormat.Color on
// MonoGame's OpenGL platforms; the silhouette is read from alpha either way.
//
// Built for DesktopGL, this is Content/GroundEffect.xnb, whose GLSL follows
// this source statement for statement (see GroundEffect.gen.py).
//-----------------------------------------------------------------------------

float4x4 World;
float4x4 View;
float4x4 Projection;

texture2D Texture;
texture2D ShadowTexture;

sampler TextureSampler : register(s0) = sampler_state
{
    Texture = <Texture>;
};

sampler ShadowSampler : register(s1) = sampler_state
{
    Texture = <ShadowTexture>;
    MinFilter = Linear;
    MagFilter = Linear;
    MipFilter = Linear;
    AddressU = Clamp;
    AddressV = Clamp;
};

// Fraction of the floor's colour removed where the silhouette alpha is 1.
static const float ShadowStrength = 0.5;

struct VertexShaderInput
{
    float4 Position : POSITION0;
    float2 TexCoord : TEXCOORD0;
};

struct VertexShaderOutput
{
    float4 Position       : POSITION0;
    float2 TexCoord       : TEXCOORD0;
    float4 ScreenPosition : TEXCOORD1;   // clip-space position, divided per pixel
};

VertexShaderOutput GroundVertexShader(VertexShaderInput input)
{
    VertexShaderOutput output;

    float4 worldPosition = mul(input.Position, World);
    float4 viewPosition = mul(worldPosition, View);
    output.Position = mul(viewPosition, Projection);

    output.TexCoord = input.TexCoord;
    output.ScreenPosition = output.Position;

    return output;
}

float4 GroundPixelShader(VertexShaderOutput input) : COLOR0
{
    float4 color = tex2D(TextureSampler, input.TexCoord);

    // Clip space (-1..1, y up) to texture space (0..1, y down).
    float2 screen = input.ScreenPosition.xy / input.ScreenPosition.w;
    float2 shadowCoord = screen * float2(0.5, -0.5) + 0.5;

    float shadow = tex2D(ShadowSampler, shadowCoord).a;
    color.rgb *= 1.0 - shadow * ShadowStrength;

    return color;
}

technique Ground
{
    pass Pass0
    {
        VertexShader = compile vs_2_0 GroundVertexShader();
        PixelShader = compile ps_2_0 GroundPixelShader();
    }
}

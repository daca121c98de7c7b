#!/usr/bin/env python3
# Writes GroundEffect.xnb: GroundEffect.fx compiled by hand for MonoGame DesktopGL.
# The .xnb holds an MGFX (version 11, OpenGL profile) effect whose two shaders are
# the GLSL below, in the layout MonoGame's Effect and Shader constructors read.
# Run: python3 GroundEffect.gen.py   (writes GroundEffect.xnb next to this script)
import os
import struct
import zlib

VERTEX_SHADER = """\
#ifdef GL_ES
precision highp float;
precision mediump int;
#endif

// World in [0..3], View in [4..7], Projection in [8..11]: one matrix column per vec4.
uniform vec4 vs_uniforms_vec4[12];
uniform vec4 posFixup;

attribute vec4 vs_Position;   // POSITION0
attribute vec4 vs_TexCoord;   // TEXCOORD0

varying vec4 vTexCoord0;      // TEXCOORD0: canvas texture coordinate
varying vec4 vTexCoord1;      // TEXCOORD1: clip-space position

void main()
{
    mat4 World = mat4(vs_uniforms_vec4[0], vs_uniforms_vec4[1], vs_uniforms_vec4[2], vs_uniforms_vec4[3]);
    mat4 View = mat4(vs_uniforms_vec4[4], vs_uniforms_vec4[5], vs_uniforms_vec4[6], vs_uniforms_vec4[7]);
    mat4 Projection = mat4(vs_uniforms_vec4[8], vs_uniforms_vec4[9], vs_uniforms_vec4[10], vs_uniforms_vec4[11]);

    // mul(v, M) of the source: row vector times matrix.
    vec4 worldPosition = vs_Position * World;
    vec4 viewPosition = worldPosition * View;
    vec4 position = viewPosition * Projection;

    vTexCoord0 = vec4(vs_TexCoord.xy, 0.0, 0.0);
    vTexCoord1 = position;

    // MonoGame's clip-space fix-up: flip y when drawing into a render target,
    // optional half-pixel offset, depth 0..1 to OpenGL's -1..1.
    gl_Position = position;
    gl_Position.y = gl_Position.y * posFixup.y;
    gl_Position.xy += posFixup.zw * gl_Position.ww;
    gl_Position.z = gl_Position.z * 2.0 - gl_Position.w;
}
"""

PIXEL_SHADER = """\
#ifdef GL_ES
precision mediump float;
precision mediump int;
#endif

uniform sampler2D TextureSampler;   // Texture, slot 0
uniform sampler2D ShadowSampler;    // ShadowTexture, slot 1

varying vec4 vTexCoord0;
varying vec4 vTexCoord1;

// Fraction of the floor's colour removed where the silhouette alpha is 1.
const float ShadowStrength = 0.5;

void main()
{
    vec4 color = texture2D(TextureSampler, vTexCoord0.xy);

    // Clip space (-1..1, y up) to texture space (0..1, y down).
    vec2 screen = vTexCoord1.xy / vTexCoord1.w;
    vec2 shadowCoord = screen * vec2(0.5, -0.5) + 0.5;

    float shadow = texture2D(ShadowSampler, shadowCoord).a;
    color.rgb *= 1.0 - shadow * ShadowStrength;

    gl_FragColor = color;
}
"""

# MonoGame enum values
CLASS_MATRIX, CLASS_OBJECT = 2, 3
TYPE_SINGLE, TYPE_TEXTURE2D = 3, 7
USAGE_POSITION, USAGE_TEXCOORD = 0, 2
SAMPLER_2D = 0
FILTER_LINEAR, ADDRESS_CLAMP = 0, 1


def u8(v): return struct.pack('<B', v)
def i16(v): return struct.pack('<h', v)
def u16(v): return struct.pack('<H', v)
def i32(v): return struct.pack('<i', v)
def f32(v): return struct.pack('<f', v)


def uleb(n):  # .NET 7-bit encoded integer
    out = b''
    while True:
        b = n & 0x7F
        n >>= 7
        if n:
            out += u8(b | 0x80)
        else:
            return out + u8(b)


def string(s):  # BinaryWriter.Write(string)
    data = s.encode('utf-8')
    return uleb(len(data)) + data


def shader(is_vertex, entry, glsl, samplers, cbuffers, attributes):
    code = glsl.encode('ascii')
    out = u8(is_vertex) + string('GroundEffect.fx') + string(entry)
    out += i32(len(code)) + code
    out += u8(len(samplers))
    for texture_slot, name, parameter, state in samplers:
        out += u8(SAMPLER_2D) + u8(texture_slot) + u8(texture_slot)
        out += u8(state is not None)
        if state is not None:
            address, filt = state
            out += u8(address) * 3                  # AddressU, V, W
            out += u8(255) * 4                      # BorderColor
            out += u8(filt) + i32(4) + i32(0) + f32(0.0)  # Filter, MaxAnisotropy, MaxMipLevel, LodBias
        out += string(name) + u8(parameter)
    out += u8(len(cbuffers)) + b''.join(u8(c) for c in cbuffers)
    out += u8(len(attributes))
    for location, (name, usage, index) in enumerate(attributes):
        out += string(name) + u8(usage) + u8(index) + i16(location)
    return out


def parameter(cls, typ, name, rows, cols):
    out = u8(cls) + u8(typ) + string(name) + string('') + i32(0)  # semantic, no annotations
    out += u8(rows) + u8(cols) + i32(0) + i32(0)                  # no elements, no members
    if typ == TYPE_SINGLE:
        out += f32(0.0) * (rows * cols)
    return out


def effect():
    body = i32(1)  # constant buffers
    body += string('vs_uniforms_vec4') + i16(192) + i32(3)
    body += i32(0) + u16(0) + i32(1) + u16(64) + i32(2) + u16(128)

    body += i32(2)  # shaders
    body += shader(True, 'GroundVertexShader', VERTEX_SHADER, [], [0],
                   [('vs_Position', USAGE_POSITION, 0), ('vs_TexCoord', USAGE_TEXCOORD, 0)])
    body += shader(False, 'GroundPixelShader', PIXEL_SHADER,
                   [(0, 'TextureSampler', 3, None),
                    (1, 'ShadowSampler', 4, (ADDRESS_CLAMP, FILTER_LINEAR))], [], [])

    body += i32(5)  # parameters
    body += parameter(CLASS_MATRIX, TYPE_SINGLE, 'World', 4, 4)
    body += parameter(CLASS_MATRIX, TYPE_SINGLE, 'View', 4, 4)
    body += parameter(CLASS_MATRIX, TYPE_SINGLE, 'Projection', 4, 4)
    body += parameter(CLASS_OBJECT, TYPE_TEXTURE2D, 'Texture', 0, 0)
    body += parameter(CLASS_OBJECT, TYPE_TEXTURE2D, 'ShadowTexture', 0, 0)

    body += i32(1)  # techniques
    body += string('Ground') + i32(0) + i32(1)                # name, annotations, passes
    body += string('Pass0') + i32(0) + i32(0) + i32(1)        # name, annotations, vertex, pixel shader
    body += u8(0) * 3                                         # no blend, depth or rasterizer state

    key = struct.unpack('<i', struct.pack('<I', zlib.crc32(body)))[0]
    return b'MGFX' + u8(11) + u8(0) + i32(key) + body + b'MGFX'


def xnb(blob):
    reader = 'Microsoft.Xna.Framework.Content.EffectReader, MonoGame.Framework'
    content = uleb(1) + string(reader) + i32(0) + uleb(0)     # one reader, no shared resources
    content += uleb(1) + i32(len(blob)) + blob                # the Effect: reader 1, MGFX code
    return b'XNBd' + u8(5) + u8(0) + i32(10 + len(content)) + content


if __name__ == '__main__':
    path = os.path.join(os.path.dirname(os.path.abspath(__file__)), 'GroundEffect.xnb')
    with open(path, 'wb') as f:
        f.write(xnb(effect()))
    print('wrote', path)

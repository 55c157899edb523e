// The terrain's effect: technique Ground. WORLD, VIEW and PROJ transform each vertex; the four
// textures are blended by the vertex's weights (TEXCOORD1), and lit by a directional LIGHT
// with AMBIENT when ENABLE_LIGHT.
float4x4 WORLD;
float4x4 VIEW;
float4x4 PROJ;

bool ENABLE_LIGHT;
float3 LIGHT;
float AMBIENT;

texture Texture1;
texture Texture2;
texture Texture3;
texture Texture4;

sampler Sampler1 = sampler_state { Texture = <Texture1>; MinFilter = Linear; MagFilter = Linear; AddressU = Wrap; AddressV = Wrap; };
sampler Sampler2 = sampler_state { Texture = <Texture2>; MinFilter = Linear; MagFilter = Linear; AddressU = Wrap; AddressV = Wrap; };
sampler Sampler3 = sampler_state { Texture = <Texture3>; MinFilter = Linear; MagFilter = Linear; AddressU = Wrap; AddressV = Wrap; };
sampler Sampler4 = sampler_state { Texture = <Texture4>; MinFilter = Linear; MagFilter = Linear; AddressU = Wrap; AddressV = Wrap; };

struct VertexOut
{
    float4 Position : POSITION;
    float4 TextureCoordinate : TEXCOORD0;
    float4 TextureWeights : TEXCOORD1;
    float Light : TEXCOORD2;
};

VertexOut GroundVS(float4 position : POSITION, float3 normal : NORMAL, float4 coordinate : TEXCOORD0, float4 weights : TEXCOORD1)
{
    VertexOut output;
    output.Position = mul(mul(mul(position, WORLD), VIEW), PROJ);
    output.TextureCoordinate = coordinate;
    output.TextureWeights = weights;
    output.Light = 1;
    if (ENABLE_LIGHT)
        output.Light = saturate(dot(normalize(mul(normal, (float3x3)WORLD)), -normalize(LIGHT))) + AMBIENT;
    return output;
}

float4 GroundPS(VertexOut input) : COLOR0
{
    float2 uv = input.TextureCoordinate.xy;
    float4 color = tex2D(Sampler1, uv) * input.TextureWeights.x;
    color += tex2D(Sampler2, uv) * input.TextureWeights.y;
    color += tex2D(Sampler3, uv) * input.TextureWeights.z;
    color += tex2D(Sampler4, uv) * input.TextureWeights.w;
    color.rgb *= input.Light;
    return color;
}

technique Ground
{
    pass Pass0
    {
        VertexShader = compile vs_2_0 GroundVS();
        PixelShader = compile ps_2_0 GroundPS();
    }
}

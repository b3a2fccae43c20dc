// Placeholder: refracts the peeked layer through a scrolling displacement texture (slot 1).
float2 DisplacementScroll;

sampler TextureSampler : register(s0);
sampler DisplacementSampler : register(s1);

float4 PixelShaderFunction(float4 color : COLOR0, float2 texCoord : TEXCOORD0) : COLOR0
{
    float2 displacement = tex2D(DisplacementSampler, DisplacementScroll + texCoord / 3).xy;
    return tex2D(TextureSampler, texCoord + (displacement - 0.5) * 0.05) * color;
}

technique Refraction
{
    pass Pass1
    {
        PixelShader = compile ps_2_0 PixelShaderFunction();
    }
}

// Placeholder: adds the blurred glow (slot 0) to the scene (slot 1).
sampler GlowSampler : register(s0);
sampler SceneSampler : register(s1);

float4 PixelShaderFunction(float2 texCoord : TEXCOORD0) : COLOR0
{
    return tex2D(GlowSampler, texCoord) + tex2D(SceneSampler, texCoord);
}

technique GlowComposite
{
    pass Pass1
    {
        PixelShader = compile ps_2_0 PixelShaderFunction();
    }
}

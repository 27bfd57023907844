// placeholder effect: declares the parameters the code looks up by name
float2 SampleOffsets[15];
float SampleWeights[15];
technique GaussianBlur { pass P0 { } }

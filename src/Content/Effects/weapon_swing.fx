// placeholder effect: declares the parameters the code looks up by name
float4x4 xWorld;
float4x4 xView;
float4x4 xProjection;
texture xTexture;
technique Textured_2_0 { pass P0 { } }

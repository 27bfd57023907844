// placeholder effect: declares the parameters the code looks up by name
float4x4 World;
float4x4 View;
float4x4 Projection;
float4x4 Bones[59];
bool FlippedNormalX;
texture Texture;
bool DisableLightning;
int FrameSet;
float4 PointLightsPositions[8];
float4 PointLightsColors[8];
float PointLightsRanges[8];
float3 Light0Direction;
float3 Light0Color;
float3 AmbientColor;
technique Main { pass P0 { } }

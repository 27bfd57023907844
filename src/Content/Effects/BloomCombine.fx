// placeholder effect: declares the parameters the code looks up by name
float BloomIntensity;
float BaseIntensity;
float BloomSaturation;
float BaseSaturation;
texture BaseTexture;
technique BloomCombine { pass P0 { } }

// placeholder effect: declares the parameters the code looks up by name
float BloomThreshold;
technique BloomExtract { pass P0 { } }

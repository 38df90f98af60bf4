// Adjust levels: stretches studio range (16-235) to full range (0-255).
uniform sampler2D videoTexture;
varying vec2 texCoord;
void main()
{
    vec4 c = texture2D(videoTexture, texCoord);
    gl_FragColor = vec4(clamp((c.rgb - 16.0 / 255.0) * (255.0 / 219.0), 0.0, 1.0), c.a);
}

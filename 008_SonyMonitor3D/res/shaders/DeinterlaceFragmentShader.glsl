// Deinterlace: blends each line with the line below it, so the two fields merge into one picture.
uniform sampler2D videoTexture;
uniform float textureHeight;
varying vec2 texCoord;
void main()
{
    vec4 line = texture2D(videoTexture, texCoord);
    vec4 next = texture2D(videoTexture, texCoord + vec2(0.0, 1.0 / textureHeight));
    gl_FragColor = mix(line, next, 0.5);
}

// Checkerboard stereo: passes the texture coordinate on; the fragment shader picks the eye by pixel.
varying vec2 texCoord;
void main()
{
    texCoord = gl_MultiTexCoord0.st;
    gl_Position = ftransform();
}

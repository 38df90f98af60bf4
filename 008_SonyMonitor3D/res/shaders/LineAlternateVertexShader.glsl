// Line-by-line stereo: passes the texture coordinate on; the fragment shader picks the eye by row.
varying vec2 texCoord;
void main()
{
    texCoord = gl_MultiTexCoord0.st;
    gl_Position = ftransform();
}

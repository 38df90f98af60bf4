// Checkerboard stereo: display pixels whose column plus row is even show the left view, the others the right view.
uniform sampler2D leftView;
uniform sampler2D rightView;
varying vec2 texCoord;
void main()
{
    if (mod(floor(gl_FragCoord.x) + floor(gl_FragCoord.y), 2.0) < 1.0)
        gl_FragColor = texture2D(leftView, texCoord);
    else
        gl_FragColor = texture2D(rightView, texCoord);
}

// Line-by-line stereo: even display rows show the left view, odd rows the right view.
uniform sampler2D leftView;
uniform sampler2D rightView;
varying vec2 texCoord;
void main()
{
    if (mod(floor(gl_FragCoord.y), 2.0) < 1.0)
        gl_FragColor = texture2D(leftView, texCoord);
    else
        gl_FragColor = texture2D(rightView, texCoord);
}

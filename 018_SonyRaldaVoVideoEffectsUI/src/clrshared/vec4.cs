namespace clrshared
{
    /// <summary>
    /// Four floats: three colour components and alpha (W), in whatever colour space they were
    /// asked for.
    /// </summary>
    public struct vec4
    {
        public float X;
        public float Y;
        public float Z;
        public float W;

        public vec4(float x, float y, float z, float w)
        {
            X = x;
            Y = y;
            Z = z;
            W = w;
        }
    }
}

/*
 * Holds one envelope point as a frame number and its value, both public and mutable.
 */
using Sony.Vegas;

namespace LorveNo
{
    public class Keyframe
    {
        public long when;
        public double value;
        public Keyframe(long when, double value)
        {
            this.when = when;
            this.value = value;
        }
    }
}

/*
 * Render bookkeeping: a nesting depth, one processed counter per text level sized by Level.Count,
 * and a reference scale fixed at construction.
 */
namespace Sony.RaldaVo.TextGen.CoreGraphics.NodeLibrary
{
    public class RenderStatus
    {
        public enum Level {
            Paragraph, Line, Word, Character, Count
        }

        public int NestedRenderLevel = 0;
        public int[] Processed = new int[(int)Level.Count];
        public readonly double ReferenceScale = -9.999999999999998e+14;

        public RenderStatus(double referenceScale)
        {
            ReferenceScale = referenceScale;
        }
    };
}

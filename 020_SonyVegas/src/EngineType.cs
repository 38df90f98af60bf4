/*
 * Engine kinds, numbered from None at zero to Assembly at four.
 */
namespace Sony.Vegas
{
    public enum EngineType
    {
        None = 0,
        VBScript = 1,
        JScript = 2,
        CSharp = 3,
        Assembly = 4
    }
}

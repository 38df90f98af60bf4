namespace ldr
{
    /// <summary>
    /// Short name under which the designer code calls the resource loader (ldr.j.load_resources).
    /// </summary>
    public class j : ResourceLoader
    {
    }
}

namespace ldr
{
	/// <summary>
	/// Name under which the designer code calls the resource loader (ldr.ResourceLoader.load_resources).
	/// </summary>
	public class ResourceLoader : localization
	{
	}
}

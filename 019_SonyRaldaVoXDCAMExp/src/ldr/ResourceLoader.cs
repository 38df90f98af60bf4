namespace ldr
{
	/// <summary>
	/// Names under which the designer code calls the resource loader (ldr.ResourceLoader.load_resources,
	/// ldr.b.load_resources); both are localization.
	/// </summary>
	public class ResourceLoader : localization
	{
	}

	public class b : localization
	{
	}
}

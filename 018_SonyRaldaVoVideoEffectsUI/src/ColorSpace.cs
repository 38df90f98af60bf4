namespace Sony.RaldaVo.VideoEffectsUI
{
	/// <summary>
	/// Types of colour spaces
	/// </summary>
	public enum ColorSpace
	{
		/// <summary>
		/// Unknown
		/// </summary>
		Unknown ,

		/// <summary>
		/// RGBA
		/// </summary>
		RGBA ,

		/// <summary>
		/// HSVAd
		/// </summary>
		HSVAd ,

		/// <summary>
		/// HSVA
		/// </summary>
		HSVA ,

		/// <summary>
		/// HSLA
		/// </summary>
		HSLA ,

		/// <summary>
		/// Lab
		/// </summary>
		Lab
	}
}

namespace Sony.RaldaVo.Archive {
	public interface IArchiveType {
		/// <summary>
		/// Called when the archive type is first chosen in the UI. This gives
		/// the archive type a place to revise settings in a self-consistent way
		/// or otherwise act to verify and/or augment the chosen settings.
		/// </summary>
		void InitialConform(ArchiveChoices choices);
		/// <summary>
		/// Called whenever the settings are committed and validated. This gives
		/// the archive type a place to revise settings in a self-consistent way.
		/// </summary>
		void Conform(ArchiveChoices choices);

		// These are here so that the UI can present the settings faithfully, but still
		// be interchangeable between archive types.
		bool CanIncludeMedia { get; }
		bool CanIncludeProxy { get; }
		bool CanIncludeNested { get; }
		string ProjectFileExtension { get; }
		string LocalizedTitle { get; }
		/// <summary>
		/// Runs the archive with the given choices, reporting through the logger and the progress
		/// display.
		/// </summary>
		void Invoke(ArchiveChoices choices, ArchiveLogger logger, IProgressDisplay progressDisplay);
	}
	/// <summary>
	/// Optional companion interface: an archive type that implements it also supplies a help topic
	/// ID.
	/// </summary>
	public interface IArchiveTypeHelpProvider {
		uint HelpID { get; }
	}
}

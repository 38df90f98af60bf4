namespace Sony.Capture
{
	public delegate void ClipEventHandler(object sender, ClipEventArgs args);

	/// <summary>
	/// Enumeration of edit lock indices for GetEditLock method
	/// </summary>
	public enum ClipEditLockID
	{
		/// <summary>
		/// Member order sets the index values 0, 1 and 2, so reordering changes the index each name
		/// maps to.
		/// </summary>
		Length,
		Out,
		In,
	}

	/// <summary>
	/// Declaration of the clip browser icon indices
	/// </summary>
	public enum IconID
	{
		/// <summary>
		/// Icon indices follow declaration order from 0; inserting or reordering members shifts
		/// every later index.
		/// </summary>
		Open,
		ManageDisk,
		Save,
		Props,
		Reconnect,
		DeleteItem,
		AddFolder,
		CaptureClip,
		Record,
		Play,
		Pause,
		Stop,
		FastRev,
		FastFwd,
		SeekTimecode,
		AddToLog,
		MarkIn,
		MarkOut,
		Calc,
		CueIn,
		CueOut,
		StepRev,
		StepFwd,

		// The host toolbar icons the panel asks the host's image list for (see ImageIndexForIconID).
		OpenPath,
		ChangePath,
		Prefs,
		DeviceSetup,
		CapMode,
		CapRegion,
		Tape,
		RecBatch,
		FRev,
		Rev,
		RevPlay,
		FFwd,
		Ffwd,
		Eject,
		TimecodePublish,
		TimecodeSync,
		AudioCapability,
		Unattended,
		Breaking,
	}
}

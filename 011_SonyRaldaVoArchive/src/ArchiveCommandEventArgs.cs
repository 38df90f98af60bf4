/*
 * Event data carrying the archive type a command applies to.
 */
using System;

namespace Sony.RaldaVo.Archive {
	public class ArchiveCommandEventArgs : EventArgs {
    public IArchiveType ArchiveType;
    public ArchiveCommandEventArgs() : base() {
    }
  }
}

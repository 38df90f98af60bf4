using System.Collections;
using System.Collections.Generic;
using Sony.Vegas;

namespace Sony.RaldaVo.Archive {
	public class ArchiveModule : ICustomCommandModule {
		protected Vegas.Vegas m_Vegas;

		/// <summary>
		/// Registers the "vegas" type before building the commands, so the export command can read
		/// that same instance back from the registry.
		/// </summary>
		ICollection ICustomCommandModule.GetCustomCommands() {
			// "vegas" archive type is special -- we create it here and register it
			// in the archive type registry
			ArchiveTypeRegistry.Instance["vegas"] = new VegasArchiveType(m_Vegas);

			return new CustomCommand[] {
				new ArchiveCommand(m_Vegas, "Archive", null),
				new ArchiveCommand(m_Vegas, "Sony Vegas Pro Export", ArchiveTypeRegistry.Instance["vegas"])
			};
		}

		void ICustomCommandModule.InitializeModule(Vegas.Vegas vegas) {
			m_Vegas = vegas;
		}
	}
}

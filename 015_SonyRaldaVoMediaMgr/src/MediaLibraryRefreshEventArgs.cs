/*
 * Records which kinds of media library change have happened as one integer bit mask, and passes
 * that mask, an item list or a library to event handlers. MediaLibraryChanges ORs the integer
 * value of each LibraryChange into m_changes, and ~0 (all bits set) stands for every change at
 * once.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Collections;

namespace Sony.RaldaVo.MediaMgr {

	public class MediaLibraryChanges {
		private int m_changes = 0;

		/// <summary>
		/// With every bit set, IsChanged returns true for any nonzero LibraryChange.
		/// </summary>
		public static readonly MediaLibraryChanges All = new MediaLibraryChanges(~0);

		public MediaLibraryChanges() {
			m_changes = 0;
		}

		public MediaLibraryChanges(LibraryChange c) {
			m_changes = Convert.ToInt32(c);
		}

		private MediaLibraryChanges(int i) {
			m_changes = i;
		}

		public void SetAll() {
			m_changes = ~0;
		}
		
		public void Add(MediaLibraryChanges changes) {
			m_changes |= changes.m_changes;
		}
		
		public void Add(LibraryChange c) {
			m_changes |= Convert.ToInt32(c);
		}

		public bool IsChanged(LibraryChange c) {
			// True when any bit is shared: with a mask of 5 and a value of 4, 5 & 4 = 4, so the
			// result is true; a value of 0 never matches.
			return ((m_changes & Convert.ToInt32(c)) != 0);
		}

		public void Clear() {
			m_changes = 0;
		}

		public override string ToString() {
			// A full mask returns "All" here instead of every name.
			if (m_changes == ~0)
				return "All";

			StringBuilder sb = new StringBuilder();
			// Appends each matching name followed by a space, so the result keeps a trailing
			// space; an empty result becomes "No Changes".
			Array v = Enum.GetValues(typeof(LibraryChange));
			foreach (object o in v) {
				LibraryChange c = (LibraryChange)o;
				if (IsChanged(c)) {
					sb.Append( c.ToString() );
					sb.Append( ' ' );
				}
			}

			if (sb.Length == 0)
				sb.Append("No Changes");

			return sb.ToString();
		}
	}


	public class MediaLibraryRefreshEventArgs : EventArgs {
		public MediaLibraryChanges Changes;

		public MediaLibraryRefreshEventArgs(MediaLibraryChanges changes) {
			Changes = changes;
		}
	}

	public class MediaLibraryRefreshItemsArgs : EventArgs {
		public IList Items;

		public MediaLibraryRefreshItemsArgs(IList items) {
			Items = items;
		}
	}

	public class MediaLibraryBackupPrepEventArgs : EventArgs {
		private MediaLibrary m_lib;

		public MediaLibraryBackupPrepEventArgs (MediaLibrary lib) {
			m_lib = lib;
		}

		public MediaLibrary MediaLibrary {
			get {
				return m_lib;
			}
		}
	}
}

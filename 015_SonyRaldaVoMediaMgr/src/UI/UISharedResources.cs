/*
 * Loads the toolbar glyph strips and standalone images the forms share from embedded PNG resources
 * once, and hands the same objects to every caller through GetInstance. The constructor turns each
 * strip into an ImageList through NativeWin32. Unless IsWinXP reports true, it also builds a
 * desaturated twin. On XP those twins stay null, so callers of the Desaturated properties must
 * handle null. Every property getter goes through ThrowIfDisposedAlready, so after Dispose any
 * getter on that instance throws. Dispose also clears the static field, so the next GetInstance
 * call builds a fresh instance.
 */
namespace Sony.RaldaVo.MediaMgr.UI {
	using System;
	using System.IO;
	using System.Reflection;
	using System.Drawing;
	using System.Windows.Forms;

	using Sony.RaldaVo.Kernel;
	using Sony.RaldaVo.Tools;
	using Sony.RaldaVo.MediaMgr.UI;

	/// <summary>
	/// All forms share some resources.  It's tough for a child form to look up and down the heirarchy
	/// so a singleton is used.  The first instantiation will happen in the constructor of the master
	/// form, and sub forms will get the instance from the singleton.
	/// </summary>
	public class UISharedResources : IDisposable {
		/// <summary>
		/// Manifest resource names that GetManifestResourceStream must match exactly, including the
		/// namespace prefix, or no image can be built from the returned stream.
		/// </summary>
		private const string MAIN_TB_MAPPING_RESOURCE_NAME = "Sony.RaldaVo.MediaMgr.res.medialibrary.png";
		private const string SMALL_TB_MAPPING_RESOURCE_NAME = "Sony.RaldaVo.MediaMgr.res.medialibtb.png";
		private const string TAGS_MAPPING_RESOURCE_NAME = "Sony.RaldaVo.MediaMgr.res.tags.png";
		private const string PLAYBUTTON_MAPPING_RESOURCE_NAME = "Sony.RaldaVo.MediaMgr.res.playbutton.png";
		private const string DELETE_MAPPING_RESOURCE_NAME = "Sony.RaldaVo.MediaMgr.res.delete.png";
		private const string PENDING_THUMBNAIL_AVAILABLE = "Sony.RaldaVo.MediaMgr.res.pending_thumbnail.png";
		private const string MATCHMODES_MAPPING_RESOURCE_NAME = "Sony.RaldaVo.MediaMgr.res.matchmodes2.png";
		private const string LIGHTBULB_MAPPING_RESOURCE_NAME = "Sony.RaldaVo.MediaMgr.res.lightbulb.png";

		/// <summary>
		/// Positions of glyphs in the main toolbar strip, used as ImageList indices; no constant
		/// names position 7.
		/// </summary>
		public const int MAINGLYPH_SCAN_IX = 0;
		public const int MAINGLYPH_NEWLIB_IX = 1;
		public const int MAINGLYPH_OPENLIB_IX = 2;
		public const int MAINGLYPH_BACK_IX = 3;
		public const int MAINGLYPH_FORWARD_IX = 4;
		public const int MAINGLYPH_SEARCH_IX = 5;
		public const int MAINGLYPH_CAUTION_IX = 6; // exclamation
		public const int MAINGLYPH_PLAY_IX = 8;
		public const int MAINGLYPH_PAUSE_IX = 9;
		public const int MAINGLYPH_STOP_IX = 10;
		public const int MAINGLYPH_AUTOPREVIEW_IX = 11;
		public const int MAINGLYPH_SAVE_IX = 12;
		public const int MAINGLYPH_DELETE_IX = 13;
		public const int MAINGLYPH_SHOWALL_IX = 14;
		public const int MAINGLYPH_ANY_IX = 15;
		public const int MAINGLYPH_ALL_IX = 16;
		public const int MAINGLYPH_REFRESH_IX = 17;
		public const int MAINGLYPH_PREFS_IX = 18;
		public const int MAINGLYPH_CHANGEVIEW_IX = 19;
		public const int MAINGLYPH_REFERENCELIB_IX = 20;

		public const int MAINGLYPH_ADDPROPERTY_IX = 21;
		public const int MAINGLYPH_YELLOWCHECK_IX = 22;
		public const int MAINGLYPH_GREENCHECK_IX = 23;
		public const int MAINGLYPH_SAVETAGSTOFILES_IX = 24;
		public const int MAINGLYPH_blank_IX = 25;
		public const int MAINGLYPH_unknown_IX = 26;
		public const int MAINGLYPH_QUESTION_MARK_IX = 27;
		public const int MAINGLYPH_NOT_EQUALS_IX = 28;

		/// <summary>
		/// Positions of glyphs in the small toolbar strip, used as indices into the small
		/// ImageLists.
		/// </summary>
		public const int SMALLGLYPH_BRUSH_IX = 0;
		public const int SMALLGLYPH_ERASER_IX = 1;
		public const int SMALLGLYPH_TAGADD_IX = 2;
		public const int SMALLGLYPH_TAGDELETE_IX = 3;
		public const int SMALLGLYPH_MATCHALL_MATCHANY_IX = 4;
		public const int SMALLGLYPH_NOT_IX = 5; //showneg.bmp ("!")
		public const int SMALLGLYPH_STAR_IX = 6;
		public const int SMALLGLYPH_HOTSTAR_IX = 7;
		public const int SMALLGLYPH_CHANGEVIEW_IX = 8;
		public const int SMALLGLYPH_ADD_IX = 9;
		// Shared resources
		public const int MATCHMODES_ALL_IX = 0;
		/// <summary>
		/// Position of the any glyph in the match-modes strip, following all at 0.
		/// </summary>
		public const int MATCHMODES_ANY_IX = 1;

		/// <summary>
		/// Holds the one shared instance; it is null before the first GetInstance call and again
		/// after Dispose.
		/// </summary>
		static UISharedResources singleton;
		private bool m_isDisposed;
		private ImageList m_mainGlyphImageList;			// glyphs for toolbars
		/// <summary>
		/// Stays null when running on XP, as do the other Desat lists.
		/// </summary>
		private ImageList m_mainGlyphImageListDesat;	// glyphs for toolbars (aren't really disabled states, but better than nothing)
		private ImageList m_smallGlyphImageList;			// glyphs for toolbars
		private ImageList m_smallGlyphImageListDesat;		// glyphs for toolbars (aren't really disabled states, but better than nothing)
		private ImageList m_tagsImageList;
		private Image m_playButton;
		private Image m_delete;
		private Image m_pendingthumbnail;

		// all/any glyphs
		private ImageList m_matchModesImageList;		// glyphs for all/any toggling
		private ImageList m_matchModesImageListDesat;	// glyphs for all/any toggling (aren't really disabled states, but better than nothing)

		private Image m_lightbulb;


		/// <summary>
		/// This is the single source point for accessing the singleton 
		/// </summary>
		public static UISharedResources GetInstance() {
			// The first call builds the instance and loads every resource; later calls return the
			// same object until Dispose clears this field.
			if (singleton == null) {
				singleton = new UISharedResources();
			}  
			return singleton;
		}

		/// <summary>
		/// Private constructor - not externally instantiable
		/// </summary>
		private UISharedResources() {
			m_isDisposed = false;

			// Checked once and used for all three strips: on XP no desaturated list is built.
			bool isXp = NativeWin32.IsWinXP();

			Assembly myAssembly = Assembly.GetExecutingAssembly();

			Stream imageStream = myAssembly.GetManifestResourceStream(MAIN_TB_MAPPING_RESOURCE_NAME);
			Bitmap mySmileys           = new Bitmap(imageStream);
			// The Size passed is 16 by 16, the value of MAINGLYPH_ALL_IX, and SystemColors.Control
			// is the colour argument.
			m_mainGlyphImageList     = NativeWin32.CreateImageListFromAlphaBitmap(mySmileys, new Size(MAINGLYPH_ALL_IX, MAINGLYPH_ALL_IX), SystemColors.Control);
			if (!isXp) {
				// The same bitmap that fed the colour list is desaturated and fed again, so the
				// colour list must be created before this call.
				NativeWin32.DesaturateBitmap(mySmileys);
				m_mainGlyphImageListDesat     = NativeWin32.CreateImageListFromAlphaBitmap(mySmileys, new Size(MAINGLYPH_ALL_IX, MAINGLYPH_ALL_IX), SystemColors.Control);
			}

			imageStream = myAssembly.GetManifestResourceStream(SMALL_TB_MAPPING_RESOURCE_NAME);
			mySmileys           = new Bitmap(imageStream);
			// Here the Size is 16 wide by 14 high, from MAINGLYPH_SHOWALL_IX. The colour list uses
			// ControlLight while its desaturated twin below uses Control.
			m_smallGlyphImageList     = NativeWin32.CreateImageListFromAlphaBitmap(mySmileys, new Size(MAINGLYPH_ALL_IX, MAINGLYPH_SHOWALL_IX), SystemColors.ControlLight);
			if (!isXp) {
				NativeWin32.DesaturateBitmap(mySmileys);
				m_smallGlyphImageListDesat = NativeWin32.CreateImageListFromAlphaBitmap(mySmileys, new Size(MAINGLYPH_ALL_IX, MAINGLYPH_SHOWALL_IX), SystemColors.Control);
			}

			imageStream = myAssembly.GetManifestResourceStream(TAGS_MAPPING_RESOURCE_NAME);
			mySmileys           = new Bitmap(imageStream);
			// The tags and match-modes strips use SystemColors.Window as the colour argument; tags
			// has no desaturated twin.
			m_tagsImageList     = NativeWin32.CreateImageListFromAlphaBitmap(mySmileys, new Size(MAINGLYPH_ALL_IX, MAINGLYPH_ALL_IX), SystemColors.Window);

			imageStream = myAssembly.GetManifestResourceStream(PLAYBUTTON_MAPPING_RESOURCE_NAME);
			// Standalone images are kept as plain Bitmaps rather than split into ImageLists.
			m_playButton = new Bitmap(imageStream);
			imageStream = myAssembly.GetManifestResourceStream(DELETE_MAPPING_RESOURCE_NAME);
			m_delete = new Bitmap(imageStream);
			imageStream = myAssembly.GetManifestResourceStream(PENDING_THUMBNAIL_AVAILABLE);
			m_pendingthumbnail = new Bitmap(imageStream);

			imageStream = myAssembly.GetManifestResourceStream(MATCHMODES_MAPPING_RESOURCE_NAME);
			mySmileys           = new Bitmap(imageStream);
			m_matchModesImageList     = NativeWin32.CreateImageListFromAlphaBitmap(mySmileys, new Size(MAINGLYPH_ALL_IX, MAINGLYPH_ALL_IX), SystemColors.Window);

			// The match-modes twin follows the same XP rule as the toolbar strips and uses Control
			// instead of Window.
			if (!isXp) {
				NativeWin32.DesaturateBitmap(mySmileys);
				m_matchModesImageListDesat     = NativeWin32.CreateImageListFromAlphaBitmap(mySmileys, new Size(MAINGLYPH_ALL_IX, MAINGLYPH_ALL_IX), SystemColors.Control);
			}

			imageStream = myAssembly.GetManifestResourceStream(LIGHTBULB_MAPPING_RESOURCE_NAME);
			m_lightbulb = new Bitmap(imageStream);
		}

		/// <summary>
		/// Getters return the shared object itself; callers must not dispose it, since Dispose here
		/// releases it for every form that holds it.
		/// </summary>
		public ImageList MainGlyphImageList {
			get {
				ThrowIfDisposedAlready();
				return m_mainGlyphImageList;
			}
		}

		/// <summary>
		/// Null on XP, because the constructor skips the desaturated list there.
		/// </summary>
		public ImageList MainGlyphImageListDesaturated {
			get {
				ThrowIfDisposedAlready();
				return m_mainGlyphImageListDesat;
			}
		}

		public ImageList SmallGlyphImageList {
			get {
				ThrowIfDisposedAlready();
				return m_smallGlyphImageList;
			}
		}

		public ImageList SmallGlyphImageListDesaturated {
			get {
				ThrowIfDisposedAlready();
				return m_smallGlyphImageListDesat;
			}
		}

		public ImageList TagsImageList {
			get {
				ThrowIfDisposedAlready();
				return m_tagsImageList;
			}
		}
		
		public Image PlayButton {
			get {
				ThrowIfDisposedAlready();
				return m_playButton;
			}
		}
		public Image Delete {
			get {
				ThrowIfDisposedAlready();
				return m_delete;
			}
		}
		public Image PendingThumbnail {
			get {
				ThrowIfDisposedAlready();
				return m_pendingthumbnail;
			}
		}
		public Image Lightbulb {
			get {
				ThrowIfDisposedAlready();
				return m_lightbulb;
			}
		}

		public ImageList MatchModesImageList {
			get {
				ThrowIfDisposedAlready();
				return m_matchModesImageList;
			}
		}

		public ImageList MatchModesImageListDesaturated {
			get {
				ThrowIfDisposedAlready();
				return m_matchModesImageListDesat;
			}
		}

		/// <summary>
		/// Marks the instance disposed and clears the static field first, so a later GetInstance
		/// builds a new instance while any held reference to this one throws on access. A second
		/// call finds m_isDisposed set and does nothing.
		/// </summary>
		public void Dispose() {
			if (!m_isDisposed) {
				m_isDisposed = true;
				singleton = null;
				m_mainGlyphImageList.Dispose();
				m_mainGlyphImageList = null;
				// Only the desaturated lists are null-checked, because they alone can be absent;
				// the constructor assigns every other field unconditionally.
				if (m_mainGlyphImageListDesat != null) {
					m_mainGlyphImageListDesat.Dispose();
				}
				m_mainGlyphImageListDesat = null;
				m_smallGlyphImageList.Dispose();
				m_smallGlyphImageList = null;
				if (m_smallGlyphImageListDesat != null) {
					m_smallGlyphImageListDesat.Dispose();
				}
				m_smallGlyphImageListDesat = null;
				m_tagsImageList.Dispose();
				m_tagsImageList = null;
				m_playButton.Dispose();
				m_playButton = null;
				m_delete.Dispose();
				m_delete = null;
				m_pendingthumbnail.Dispose();
				m_pendingthumbnail = null;
				m_matchModesImageList.Dispose();
				m_matchModesImageList = null;
				if (m_matchModesImageListDesat != null) {
					m_matchModesImageListDesat.Dispose();
				}
				m_matchModesImageListDesat = null;
				m_lightbulb.Dispose();
				m_lightbulb = null;
			}
		}
	
		/// <summary>
		/// Guard called by every property getter; the message is passed through ResourceFactory.UT
		/// before MediaMgrException is thrown.
		/// </summary>
		private void ThrowIfDisposedAlready() {
			if (m_isDisposed) {
				String message = ResourceFactory.UT("UISharedResources already disposed - someone is using a stale reference!");
				throw new MediaMgrException(message);
			}
		} 
	}
}

using System;
using System.Windows.Forms;
using System.Drawing;
using System.Reflection;
using System.IO;

using Sony.RaldaVo.Tools;
using Sony.RaldaVo.Kernel;
using Sony.Vegas;
using SysMan;

namespace Sony.RaldaVo.DeviceExp {
	/// <summary>
	/// Class to store static resources that are shared among classes in my assembly.  
	/// The static resources will remain in memory even after no objects remain in memory.
	/// </summary>
	public class UISharedResources : IDisposable {
		/// <summary>
		/// Lazily creates the shared instance; after Dispose it is null again, so the next caller
		/// gets a fresh set of resources.
		/// </summary>
		public static UISharedResources GetInstance() {
			if (singleton == null) {
				singleton = new UISharedResources();
			}
			return singleton;
		}

		/// <summary>
		/// Singleton support
		/// Must clear this when Dispose is called so that other instances of plugin P+E -- ie. utility window vs. embedded panel -- will create fresh UI shared resources
		/// </summary>
		static private UISharedResources singleton;

		/// <summary>
		/// The edition decides both the icon strip and the cell size: 16x16 for Vegas Pro, 24x24
		/// for Movie Studio.
		/// </summary>
		private UISharedResources() {
			m_isDisposed = false;

			Assembly assembly = Assembly.GetExecutingAssembly();
			Stream iconStream;

			// Vegas Pro main nav bar (32 icons available: see toolbars.png (it has a number of rows - each row with more buttons on it)
			if (Appgrade.IsVegasPro()) {
				iconStream = assembly.GetManifestResourceStream(VEGAS_MAIN_TB_MAPPING_RESOURCE_NAME);
				Bitmap tempBitmap = new Bitmap(iconStream);

				m_mainGlyphImageList = NativeWin32.CreateImageListFromAlphaBitmap(tempBitmap, new Size(16, 16), SystemColors.Control);
				
				// This desaturates the same bitmap in place, so the normal image list has to be
				// built first, while the colours are still intact.
				NativeWin32.DesaturateBitmap(tempBitmap);
				m_mainGlyphImageListDesat = NativeWin32.CreateImageListFromAlphaBitmap(tempBitmap, new Size(16, 16), SystemColors.Control);

				// no hourglass serial number refresh support
				iconStream = assembly.GetManifestResourceStream(PENDING_THUMBNAIL_AVAILABLE);
				m_pendingthumbnail = new Bitmap(iconStream);
				iconStream = assembly.GetManifestResourceStream(OFFLINE_THUMBNAIL_AVAILABLE);
				m_offlinethumbnail = new Bitmap(iconStream);
			}
			// Movie studio main nav bar (11 icons available: see toolbarsMovieStudio.png)
			else {
				iconStream = assembly.GetManifestResourceStream(MOVIESTUDIO_MAIN_TB_MAPPING_RESOURCE_NAME);
				Bitmap tempBitmap = new Bitmap(iconStream);

                m_mainGlyphImageList = NativeWin32.CreateImageListFromAlphaBitmap(tempBitmap, new Size(24, 24), SystemColors.Control);

				NativeWin32.DesaturateBitmap(tempBitmap);
				m_mainGlyphImageListDesat = NativeWin32.CreateImageListFromAlphaBitmap(tempBitmap, new Size(24, 24), SystemColors.Control);

				// pre-Vegas-Pro (i.e. Movie Studio) hourglass image for tracking serial numbers of re-issued File->Refresh command on the same pMediaInfo object
				iconStream = assembly.GetManifestResourceStream(MOVIESTUDIO_HOURGLASS_THUMBNAIL_AVAILABLE);
				m_pendingthumbnail = new Bitmap(iconStream);
				// Both thumbnails are decoded from the same hourglass resource, so pending and
				// offline items look the same in this edition.
				iconStream = assembly.GetManifestResourceStream(MOVIESTUDIO_HOURGLASS_THUMBNAIL_AVAILABLE);
				m_offlinethumbnail = new Bitmap(iconStream);
			}

			iconStream = assembly.GetManifestResourceStream(NEWSPARKLE_MAPPING_RESOURCE_NAME);
			m_newSparkleTag = new Bitmap(iconStream);

			// The host toolbar image lists are only fetched at run time; in the designer these
			// handles stay IntPtr.Zero.
			if (Controller.NotInVisualStudioDesignMode) {
				Sony.Vegas.Vegas.COM.GetMainToolBarHIL(out m_hilVegasStandard, out m_hilVegasHot, out m_hilVegasDisabled);
			}
		}

		/// <summary>
		/// Vegas main toolbar's image list
		/// </summary>
		public IntPtr	   VegasMainToolBarImageList { get { return m_hilVegasStandard; } }
		public IntPtr	   VegasMainToolBarImageListHot { get { return m_hilVegasHot; } }
		public IntPtr	   VegasMainToolBarImageListDisabled { get { return m_hilVegasDisabled; } }
		private IntPtr     m_hilVegasStandard = IntPtr.Zero;
		private IntPtr     m_hilVegasHot = IntPtr.Zero;
		private IntPtr     m_hilVegasDisabled = IntPtr.Zero;

		public enum IconID {
			Play,
			Stop,
			AutoPreview,
			ChangeView,
			Prefs,
			ImportMedia,
			AddFolder,
			DeleteItem
		}

		/// <summary>
		/// Get an index into toolbars.bmp or toolbarsMovieStudio.bmp given an iconID for appropriate generalized button from our list
		/// </summary>
		public int GetIconIndex(IconID icon) {
			if (Appgrade.IsVegasPro()) {
				switch (icon) {					
					case IconID.Play: return 8;					
					case IconID.Stop: return 10;					
					case IconID.AutoPreview: return 11;					
					case IconID.ChangeView: return 19;					
					case IconID.Prefs: return 18;					
					case IconID.ImportMedia: return 0;					
					case IconID.AddFolder: return 23;					
					case IconID.DeleteItem: return 17;					
					default: return -1;					
				}				
			}
			else {
				switch (icon) {					
					case IconID.Play: return 0;					
					case IconID.Stop: return 1;					
					case IconID.AutoPreview: return 2;					
					case IconID.ChangeView: return 3;					
					case IconID.Prefs: return 4;					
					case IconID.ImportMedia: return 5;					
					case IconID.AddFolder: return 6;					
					case IconID.DeleteItem: return 7;					
					default: return -1;					
				}				
			}
		}

		/// <summary>
		/// This getter and the ones below throw once Dispose has run, so stale holders of the
		/// singleton fail loudly.
		/// </summary>
		public ImageList MainGlyphImageList {
			get {
				ThrowIfDisposedAlready();
				return m_mainGlyphImageList;
			}
		}

		public ImageList MainGlyphImageListDesaturated {
			get {
				ThrowIfDisposedAlready();
				return m_mainGlyphImageListDesat;
			}
		}

		public Image NewSparkleTag {
			get {
				ThrowIfDisposedAlready();
				return m_newSparkleTag;
			}
		}

		public Image PendingThumbnail {
			get {
				ThrowIfDisposedAlready();
				return m_pendingthumbnail;
			}
		}

		public Image OfflineThumbnail {
			get {
				ThrowIfDisposedAlready();
				return m_offlinethumbnail;
			}
		}

		/// <summary>
		/// Repeated calls do nothing. The singleton is cleared first so a later GetInstance builds
		/// new resources instead of returning this disposed one. The host toolbar handles are not
		/// released here.
		/// </summary>
		public void Dispose() {
			if (!m_isDisposed) {
				m_isDisposed = true;
				singleton = null;
				m_mainGlyphImageList.Dispose();
				m_mainGlyphImageList = null;
				m_mainGlyphImageListDesat .Dispose();
				m_mainGlyphImageListDesat = null;
				m_newSparkleTag.Dispose();
				m_newSparkleTag = null;
				m_pendingthumbnail.Dispose();
				m_pendingthumbnail = null;
				m_offlinethumbnail.Dispose();
				m_offlinethumbnail = null;
			}
		}
		/// <summary>
		/// The message goes through ResourceFactory.UT before it is thrown.
		/// </summary>
		private void ThrowIfDisposedAlready() {
			if (m_isDisposed) {
				string strMsg = ResourceFactory.UT("UISharedResources already disposed - someone is using a stale reference!");
				throw new ApplicationException(strMsg);
			}
		}

		private bool m_isDisposed;
		private ImageList m_mainGlyphImageList;
		private ImageList m_mainGlyphImageListDesat;
		private Image m_newSparkleTag;

		private Image m_pendingthumbnail;
		private Image m_offlinethumbnail;

		/// <summary>
		/// Vegas Pro main nav bar (32 icons available: see toolbars.png (it has a number of rows - each row with more buttons on it)
		/// </summary>
		private const string VEGAS_MAIN_TB_MAPPING_RESOURCE_NAME       = @"Sony.RaldaVo.DeviceExp.res.toolbars.png";
		
		/// <summary>
		/// Movie studio main nav bar (11 icons available: see toolbarsMovieStudio.png)
		/// </summary>
		private const string MOVIESTUDIO_MAIN_TB_MAPPING_RESOURCE_NAME = @"Sony.RaldaVo.DeviceExp.res.toolbarsMovieStudio.png";
		private const string NEWSPARKLE_MAPPING_RESOURCE_NAME = @"Sony.RaldaVo.DeviceExp.res.newsparkle.png";
		
		private const string MOVIESTUDIO_HOURGLASS_THUMBNAIL_AVAILABLE = @"Sony.RaldaVo.DeviceExp.res.hourglass_thumbnail_MovieStudio.png";	
		private const string PENDING_THUMBNAIL_AVAILABLE = @"Sony.RaldaVo.DeviceExp.res.pending_thumbnail.png";	
		private const string OFFLINE_THUMBNAIL_AVAILABLE = @"Sony.RaldaVo.DeviceExp.res.offline_thumbnail.png";	
	}
}

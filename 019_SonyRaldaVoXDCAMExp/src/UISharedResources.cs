using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

using Sony.RaldaVo.Tools;
using Sony.RaldaVo.Kernel;

namespace Sony.RaldaVo.XDCAMExp
{
	/// <summary>
	/// Static resources shared among the classes of this assembly: toolbar glyphs, the pending and
	/// offline thumbnails and the host's main toolbar image lists.
	/// </summary>
	public class UISharedResources : IDisposable
	{
		public static UISharedResources GetInstance()
		{
			if (singleton == null)
			{
				singleton = new UISharedResources();
			}
			return singleton;
		}

		static private UISharedResources singleton;

		private UISharedResources()
		{
			Assembly assembly = Assembly.GetExecutingAssembly();

			Bitmap tempBitmap = new Bitmap(assembly.GetManifestResourceStream(MAIN_TB_RESOURCE_NAME));
			m_mainGlyphImageList = NativeWin32.CreateImageListFromAlphaBitmap(tempBitmap, new Size(16, 16), SystemColors.Control);
			NativeWin32.DesaturateBitmap(tempBitmap);
			m_mainGlyphImageListDesat = NativeWin32.CreateImageListFromAlphaBitmap(tempBitmap, new Size(16, 16), SystemColors.Control);

			m_pendingthumbnail = new Bitmap(assembly.GetManifestResourceStream(PENDING_THUMBNAIL));
			m_offlinethumbnail = new Bitmap(assembly.GetManifestResourceStream(OFFLINE_THUMBNAIL));

			// The host's toolbar image lists are only there once the host has handed in its object.
			if (Controller.NotInVisualStudioDesignMode && Sony.Vegas.Vegas.COM != null)
			{
				Sony.Vegas.Vegas.COM.GetMainToolBarHIL(out m_hilVegasStandard, out m_hilVegasHot, out m_hilVegasDisabled);
			}
		}

		public IntPtr VegasMainToolBarImageList { get { return m_hilVegasStandard; } }
		public IntPtr VegasMainToolBarImageListHot { get { return m_hilVegasHot; } }
		public IntPtr VegasMainToolBarImageListDisabled { get { return m_hilVegasDisabled; } }
		private IntPtr m_hilVegasStandard = IntPtr.Zero;
		private IntPtr m_hilVegasHot = IntPtr.Zero;
		private IntPtr m_hilVegasDisabled = IntPtr.Zero;

		public enum IconID
		{
			Play,
			Stop,
			AutoPreview,
			ChangeView,
			Prefs,
			ImportMedia,
			AddFolder,
			DeleteItem
		}

		/// <summary>Index of a glyph in toolbars.png (16 pixels wide each).</summary>
		public int GetIconIndex(IconID icon)
		{
			return (int)icon;
		}

		public ImageList MainGlyphImageList { get { return m_mainGlyphImageList; } }
		public ImageList MainGlyphImageListDesaturated { get { return m_mainGlyphImageListDesat; } }
		public Image PendingThumbnail { get { return m_pendingthumbnail; } }
		public Image OfflineThumbnail { get { return m_offlinethumbnail; } }

		public void Dispose()
		{
			if (singleton == this)
			{
				singleton = null;
			}
			m_mainGlyphImageList.Dispose();
			m_mainGlyphImageListDesat.Dispose();
			m_pendingthumbnail.Dispose();
			m_offlinethumbnail.Dispose();
		}

		private ImageList m_mainGlyphImageList;
		private ImageList m_mainGlyphImageListDesat;
		private Image m_pendingthumbnail;
		private Image m_offlinethumbnail;

		private const string MAIN_TB_RESOURCE_NAME = "Sony.RaldaVo.XDCAMExp.res.toolbars.png";
		private const string PENDING_THUMBNAIL = "Sony.RaldaVo.XDCAMExp.res.pending_thumbnail.png";
		private const string OFFLINE_THUMBNAIL = "Sony.RaldaVo.XDCAMExp.res.offline_thumbnail.png";
	}
}

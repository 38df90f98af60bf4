/*
 * Builds a single shared catalogue of text-effect presets and draws animated previews of them. The
 * private constructor walks the resource names returned for this collection, keeps those under its
 * "MetaTextCollections." path, deserializes each into an item, swaps descriptions beginning with
 * "_" for display strings, sorts the list and then loads custom items. DrawItem keeps one Titler
 * built from the last item it drew and rebuilds it only when a different item arrives. Each frame
 * is rendered into an offscreen image and then copied onto the canvas.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using Sony.RaldaVo.TextGen.CorePrimitives;

namespace Sony.RaldaVo.TextGen.CoreGraphics.NodeLibrary
{
	/// <summary>
	/// A collection of MetaTextCollectionItems. The constructor searches and loads
	/// resources that begin with "MetaTextCollections.".
	/// </summary>

	public class MetaTextCollection : Collection<MetaTextCollectionItem>
	{
		#region Singleton

		/// <summary>
		/// Its static field initializer runs the private constructor once, when this nested type is
		/// initialized, and that object is the one Instance returns.
		/// </summary>
		private class StaticConstructor
		{
			internal static readonly MetaTextCollection Instance =
				new MetaTextCollection();
		}

		private MetaTextCollection()
		{
			Description = ResManager.GetDisplayString(typeof(MetaTextCollection), "_Collection");

			string[] resources = ResManager.GetResourceNames(this);
			string prefix = ResManager.ResourcePath(this, string.Empty) + "MetaTextCollections.";
			
			foreach (string name in resources)
			{
				if (name.StartsWith(prefix))
				{
					string file = name.Substring(prefix.Length);

					// A resource that fails to deserialize is skipped, and the remaining resources
					// still load.
					try
					{
						MetaTextCollectionItem item = (MetaTextCollectionItem)
							SerializerCache.Deserialize(this,
							"MetaTextCollections." + file, typeof(MetaTextCollectionItem));

						if (!string.IsNullOrEmpty(item.Description) &&
							item.Description.StartsWith("_"))
						{
							item.Description = ResManager.GetDisplayString(
								typeof(MetaTextCollectionItem), item.Description);
						}

						Items.Add(item);
					}
					catch (Exception)
					{
					}
				}
			}

			// Runs before LoadCustomItems, so this sort covers only the items read from resources.
			this.Items.Sort(ICollectionItemCompare);

			this.LoadCustomItems(typeof(MetaTextCollectionItem));
		}

		/// <summary>
		/// Singleton instance of the MetaTextCollection class.
		/// </summary>
		public static MetaTextCollection Instance
		{
			get { return StaticConstructor.Instance; }
		}

		#endregion

		private FilterLibrary.Titler titler;
		private ICollectionItem cachedItem;

		public override double GetSuggestedPreviewDuration(ICollectionItem iItem)
		{
			MetaTextCollectionItem item = (MetaTextCollectionItem)iItem;

			// Example: a base duration of 4 with PreviewSegment 0.5 gives a 2-unit preview.
			return base.GetSuggestedPreviewDuration(iItem) * item.PreviewSegment;
		}

		public override void DrawItem(GraphicsState gs, CanvasNode canvas, ICollectionItem item, double progress)
		{
			try
			{
				MetaTextCollectionItem textCollectionItem = (MetaTextCollectionItem)item;
				MetaTextEffect textEffect = textCollectionItem.Effect;

				// The cache is keyed by reference, so an equal but distinct item object still
				// causes a rebuild.
				if (!ReferenceEquals(cachedItem, item))
				{
					FilterLibrary.Titler newTitler = new FilterLibrary.Titler((MetaTextNode)textEffect.TextNode.Clone());

					Timeline.Row newRow = textEffect.TimelineRow.Clone();
					newRow.DataContext = newTitler;
					newRow.ReplaceIndices("MetaTextNodes", -1, 0);

					// Range gets the unscaled base duration, and UpdateTime(0.0, true) puts the
					// new timeline at its start before the first frame.
					newTitler.AnimationTimeline.Range = base.GetSuggestedPreviewDuration(item);
					newTitler.AnimationTimeline.RowContainer.AddRow(newTitler, newRow);
					newTitler.AnimationTimeline.UpdateTime(0.0, true);

					titler = newTitler;
					cachedItem = item;
				}

				if (titler != null)
				{
					// Progress 0..1 covers only the first PreviewSegment share of the animation:
					// progress 0.5, PreviewSegment 0.5 and Range 4 give time 1.0.
					double time = progress * textCollectionItem.PreviewSegment * titler.AnimationTimeline.Range;
					titler.AnimationTimeline.UpdateTime(time, false);
					titler.MetaTextNodes[0].UpdateSubNodeMatrices();

					SizeF dimensions = canvas.Dimensions;
					RenderSettings rs = new RenderSettings(
						dimensions.Width, canvas.Dimensions.Height, 1.0, 1.0);
					// Rounds the render size up to whole pixels, so a width of 639.2 becomes 640.
					int w = (int)Math.Ceiling(rs.Width);
					int h = (int)Math.Ceiling(rs.Height);

					using (ImageLock l = ImageManager.Instance.GetFilledImageLock(w, h,
						PixelFormat.PArgb32bpp, rs.Background))
					{
						titler.RenderTo(l, rs);

						using (Bitmap bitmap = ImageManager.Instance.BitmapFromImageLock(l))
							gs.Graphics.DrawImageUnscaled(bitmap, 0, 0);
					}
				}
			}
			catch (Exception)
			{
			}
		}
	}
}

using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using EditorHost;
using Sony.RaldaVo.Kernel.Threading;
using Sony.RaldaVo.MediaMgr;
using Xunit;

namespace Tests.P015
{
	/// <summary>
	/// The running media manager (the session fixture) joined to the editor stand-in's host objects
	/// as the stand-in hands them over: its file readers and its relation recording.
	/// </summary>
	[Collection("P015 media manager session")]
	public class EditorHostJoinTests
	{
		private readonly MediaManagerSessionFixture m_fx;

		public EditorHostJoinTests(MediaManagerSessionFixture fx)
		{
			m_fx = fx;
		}

		/// <summary>The editor stand-in (one per process) and its media manager host over the session.</summary>
		private MediaManagerHost NewHost()
		{
			Editor editor = Editor.Current ?? new Editor(Path.Combine(m_fx.Sql.Dir, "editor"));
			editor.EchoLog = false;
			return new MediaManagerHost(editor);
		}

		[Fact]
		public void ScanningAnImage_ThroughTheEditorsFileReaders_MakesItsThumbnail()
		{
			m_fx.OnUI(delegate
			{
				string file = Path.Combine(m_fx.Sql.Dir, "thumb-" + Guid.NewGuid().ToString("N").Substring(0, 6) + ".png");
				using (Bitmap picture = new Bitmap(320, 200))
					picture.Save(file, ImageFormat.Png);
				// the scan as the media manager runs it when the editor's readers are handed over
				// (the session's own host knew .wav files only)
				m_fx.Load.HandShakeIFileIOHost(NewHost());
				m_fx.Controller.MediaFileExtensions.Add("*.png");
				try
				{
					m_fx.Load.AddMediaToCurrentLibrary(1, new string[] { file });
					m_fx.Controller.WaitForWorkerQueueToEmpty();
				}
				finally
				{
					m_fx.Controller.MediaFileExtensions.Remove("*.png");
					m_fx.Load.HandShakeIFileIOHost(new WavFileIOHost());
				}

				// what the thumbnail view loads for the item: a thumbnail of the image's shape
				IItemMgr items = m_fx.Controller.ItemManager;
				ThumbThinker thinker = new ThumbThinker(items.FindPropertyType(PropertyTypeEnum.FrameWidth),
					items.FindPropertyType(PropertyTypeEnum.FrameHeight), items.FindPropertyType(PropertyTypeEnum.ThumbnailFrameIndex), new ThumbnailFileCache());
				int count = 0;
				foreach (Thumbnail thumbnail in thinker.GetShallowThumbnailCollection(items.FindItem(file)))
				{
					Assert.NotNull(thumbnail.LoadImage());
					Assert.Equal(new Size(194, 121), thumbnail.Image.Size);
					count++;
				}
				Assert.Equal(1, count);
			});
		}

		[Fact]
		public void SavingTheProject_RecordsItsMediaAsUsedTogether()
		{
			m_fx.OnUI(delegate
			{
				string folder = Path.Combine(m_fx.Sql.Dir, "rel-" + Guid.NewGuid().ToString("N").Substring(0, 6));
				Directory.CreateDirectory(folder);
				string kick = Path.Combine(folder, "kick.wav"), snare = Path.Combine(folder, "snare.wav"), other = Path.Combine(folder, "other.wav");
				foreach (string file in new string[] { kick, snare, other })
					File.WriteAllBytes(file, new byte[16]);
				m_fx.Load.AddMediaToCurrentLibrary(1, new string[] { folder });
				m_fx.Controller.WaitForWorkerQueueToEmpty();

				MediaManagerHost host = NewHost();
				host.RelationAdapter = m_fx.Load.HandShakeIRelationHost();
				Editor editor = Editor.Current;
				editor.Project.Media.Clear();
				editor.Project.AddMedia(kick);
				editor.Project.AddMedia(snare);
				Parts.Created.Add(host);
				try
				{
					bool ok;
					editor.ProjectCOM.SaveProject(Path.Combine(folder, "song.ehproj"), Sony.Vegas.ShowDialogOption.Never, false, true, out ok);
					Assert.True(ok);
					m_fx.Controller.WaitForWorkerQueueToEmpty();
				}
				finally
				{
					Parts.Created.Remove(host);
				}

				// Find related items > Used with, on kick.wav
				RelationLeafNode usedWith = new RelationLeafNode();
				usedWith.SourceItem = m_fx.Controller.ItemManager.FindItem(kick);
				usedWith.RelationType = RelationType.UsedInProject;
				QueryEventArgs query = new QueryEventArgs();
				query.SearchNode = usedWith;
				query.MaxItems = -1;
				WorkerCompleteEventArgs done = m_fx.Run(new DatabaseQueryWorker(query, null));
				Assert.Null(done.WorkerException);
				System.Collections.Generic.List<string> names = new System.Collections.Generic.List<string>();
				foreach (IItem item in ((FindResults)done.GenericResult).Objects)
					names.Add(item.DisplayName);
				names.Sort();
				Assert.Equal(new string[] { "kick.wav", "snare.wav" }, names.ToArray());
			});
		}
	}
}

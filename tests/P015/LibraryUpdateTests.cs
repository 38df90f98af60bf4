using System;
using System.IO;
using Sony.RaldaVo.Kernel.Threading;
using Sony.RaldaVo.MediaMgr;
using Xunit;

namespace Tests.P015
{
	/// <summary>
	/// Preferences > Library > Update all items in a running media manager (the session fixture).
	/// </summary>
	[Collection("P015 media manager session")]
	public class LibraryUpdateTests
	{
		private readonly MediaManagerSessionFixture m_fx;

		public LibraryUpdateTests(MediaManagerSessionFixture fx)
		{
			m_fx = fx;
		}

		[Fact]
		public void UpdateAllItems_StoresTheNewSizeOfEachChangedFile()
		{
			m_fx.OnUI(delegate
			{
				string folder = Path.Combine(m_fx.Sql.Dir, "upd-" + Guid.NewGuid().ToString("N").Substring(0, 6));
				Directory.CreateDirectory(folder);
				string[] files = { Path.Combine(folder, "a.wav"), Path.Combine(folder, "b.wav") };
				foreach (string file in files)
					File.WriteAllBytes(file, new byte[16]);
				m_fx.Load.AddMediaToCurrentLibrary(1, new string[] { folder });
				m_fx.Controller.WaitForWorkerQueueToEmpty();

				// both files grow after the scan (written later than the library's last sync)
				foreach (string file in files)
				{
					File.WriteAllBytes(file, new byte[40]);
					File.SetLastWriteTimeUtc(file, DateTime.UtcNow.AddMinutes(5));
				}
				ItemFactoryCreateParams settings = new ItemFactoryCreateParams();
				settings.AllowAll();
				WorkerCompleteEventArgs done = m_fx.Run(new DatabaseItemUpdateWorker(m_fx.Controller.MediaLibraryManager.GetActiveLibrary(), settings, false));
				Assert.Null(done.WorkerException);

				// as the Preferences page does after the update
				m_fx.Controller.RequestMediaLibraryRefresh(true, MediaLibraryChanges.All);
				m_fx.Controller.WaitForWorkerQueueToEmpty();
				foreach (string file in files)
					Assert.Equal(40L, m_fx.Controller.ItemManager.FindItem(file).SizeInBytes.Value);
			});
		}
	}
}

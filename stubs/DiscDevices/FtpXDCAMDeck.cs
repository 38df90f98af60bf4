// Stand-in for the FTP-connected disc deck that the editor handed to the disc explorer (part 019)
// through IGeneralHost.CreateXDCAMFtpObject: an IFtpXDCAM whose disc is a local folder. Requests run
// on a thread one at a time, as the deck's do; their result and progress are read back through
// GetRequestResult, GetTransferStatus and WaitForRequestStatusChange, with the deck's HRESULTs.
// A deck is reached by its address: Connect(address, folder) says which folder is the disc in the
// deck at that address (the editor stand-in connects the one its setting names); any other address
// answers "not connected". A clip file the deck receives is recorded in the disc's INDEX.XML.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
using Sony.RaldaVo.XDCAMExp;

namespace DiscDevices
{
	public class FtpXDCAMDeck : IFtpXDCAM
	{
		public const int S_OK = 0;
		public const int E_XDCAM_OPERATION_PENDING = unchecked((int)0x8004E0AC);
		public const int E_XDCAM_TIME_OUT = unchecked((int)0x8004E02C);
		public const int E_XDCAM_NOT_CONNECTED = unchecked((int)0x8004E0EC);
		public const int E_XDCAM_FCREATEFAILED = unchecked((int)0x8004E006);
		public const int E_XDCAM_FOPENFAILED = unchecked((int)0x8004E007);
		public const int E_XDCAM_FREADFAILED = unchecked((int)0x8004E008);
		public const int E_XDCAM_FWRITEFAILED = unchecked((int)0x8004E009);
		public const int E_ABORT = unchecked((int)0x80004004);
		public const int E_FAIL = unchecked((int)0x80004005);

		/// <summary>Bytes of one frame in a clip file, as the drive stand-in (ProDiscAPI.c) reads them.</summary>
		public const int FrameBytes = 1024;

		private static readonly Dictionary<string, string> s_decks = new Dictionary<string, string>();

		/// <summary>The deck at this address holds the disc in this folder.</summary>
		public static void Connect(string address, string discFolder)
		{
			lock (s_decks) s_decks[address] = discFolder;
		}

		public static void Disconnect(string address)
		{
			lock (s_decks) s_decks.Remove(address);
		}

		private readonly string m_address;
		private readonly object m_lock = new object();
		private int m_hr = S_OK;
		private long m_transferred;
		private long m_total;
		private bool m_cancel;
		private List<KeyValuePair<string, long>> m_fileInfos;
		private Thread m_thread;

		public FtpXDCAMDeck(string address, string username, string password)
		{
			m_address = address;
		}

		private string Root
		{
			get
			{
				lock (s_decks)
				{
					string root;
					return s_decks.TryGetValue(m_address, out root) ? root : null;
				}
			}
		}

		private string Local(string discPath)
		{
			return Path.Combine(Root, discPath.TrimStart('/').Replace('/', Path.DirectorySeparatorChar));
		}

		/// <summary>Runs one request on its own thread; its HRESULT is the request's result.</summary>
		private void StartRequest(Func<int> request)
		{
			lock (m_lock)
			{
				m_hr = E_XDCAM_OPERATION_PENDING;
				m_transferred = 0;
				m_total = 0;
				m_cancel = false;
				m_fileInfos = null;
			}
			m_thread = new Thread(() =>
			{
				int hr;
				try
				{
					hr = (Root == null) ? E_XDCAM_NOT_CONNECTED : request();
				}
				catch (Exception)
				{
					hr = E_FAIL;
				}
				lock (m_lock)
				{
					m_hr = hr;
					Monitor.PulseAll(m_lock);
				}
			});
			m_thread.IsBackground = true;
			m_thread.Start();
		}

		private int Copy(string source, string dest, long offset, long length, int openFailed, int createFailed)
		{
			FileStream src;
			try { src = new FileStream(source, FileMode.Open, FileAccess.Read, FileShare.Read); }
			catch (IOException) { return openFailed; }
			catch (UnauthorizedAccessException) { return openFailed; }
			using (src)
			{
				if (length < 0 || offset + length > src.Length)
					length = Math.Max(0, src.Length - offset);
				FileStream dst;
				try
				{
					Directory.CreateDirectory(Path.GetDirectoryName(dest));
					dst = new FileStream(dest, FileMode.Create, FileAccess.Write);
				}
				catch (IOException) { return createFailed; }
				catch (UnauthorizedAccessException) { return createFailed; }
				using (dst)
				{
					lock (m_lock) m_total = length;
					src.Seek(offset, SeekOrigin.Begin);
					byte[] buffer = new byte[64 * 1024];
					long left = length;
					while (left > 0)
					{
						lock (m_lock)
						{
							if (m_cancel) break;
						}
						int n = src.Read(buffer, 0, (int)Math.Min(buffer.Length, left));
						if (n <= 0) return E_XDCAM_FREADFAILED;
						dst.Write(buffer, 0, n);
						left -= n;
						lock (m_lock)
						{
							m_transferred += n;
							Monitor.PulseAll(m_lock);
						}
					}
				}
				lock (m_lock)
				{
					if (m_cancel)
					{
						File.Delete(dest);
						return E_ABORT;
					}
				}
			}
			return S_OK;
		}

		public void GetTransferStatus(out long cbTransferred, out long cbTotalToTransfer)
		{
			lock (m_lock)
			{
				cbTransferred = m_transferred;
				cbTotalToTransfer = m_total;
			}
		}

		public void CancelRequest()
		{
			lock (m_lock) m_cancel = true;
		}

		public void GetRequestResult(out int hrResult)
		{
			lock (m_lock) hrResult = m_hr;
		}

		public void WaitForRequestStatusChange(int dwTimeoutInMilliseconds)
		{
			lock (m_lock)
			{
				if (m_hr != E_XDCAM_OPERATION_PENDING)
					return;
				if (!Monitor.Wait(m_lock, dwTimeoutInMilliseconds))
					throw new COMException("Time out", E_XDCAM_TIME_OUT);
			}
		}

		/// <summary>
		/// The listing of the last EnumDirectoryFiles: an array of FtpFileInfo in memory the caller
		/// frees with Marshal.FreeCoTaskMem.
		/// </summary>
		public void GetRequestResult(out int hrResult, out int fileInfoCount, out IntPtr fileInfoArray)
		{
			List<KeyValuePair<string, long>> infos;
			lock (m_lock)
			{
				hrResult = m_hr;
				infos = m_fileInfos;
			}
			fileInfoCount = 0;
			fileInfoArray = IntPtr.Zero;
			if (hrResult != S_OK || infos == null)
				return;
			int size = Marshal.SizeOf(typeof(FtpFileInfo));
			fileInfoArray = Marshal.AllocCoTaskMem(Math.Max(1, size * infos.Count));
			for (int i = 0; i < infos.Count; i++)
			{
				FtpFileInfo fi = new FtpFileInfo();
				fi.fileName = new char[FtpFileInfo.MAX_PATH];
				infos[i].Key.CopyTo(0, fi.fileName, 0, Math.Min(infos[i].Key.Length, FtpFileInfo.MAX_PATH - 1));
				fi.fileSizeInBytes = infos[i].Value;
				Marshal.StructureToPtr(fi, new IntPtr(fileInfoArray.ToInt64() + i * size), false);
			}
			fileInfoCount = infos.Count;
		}

		public void GetFile(string localFile, string remoteFile)
		{
			StartRequest(() => Copy(Local(remoteFile), localFile, 0, -1, E_XDCAM_FOPENFAILED, E_XDCAM_FCREATEFAILED));
		}

		public void GetPartialFile(string localFile, string remoteFile, long ixStartFrame, long cFrames)
		{
			StartRequest(() => Copy(Local(remoteFile), localFile, ixStartFrame * FrameBytes, cFrames == 0 ? -1 : cFrames * FrameBytes,
				E_XDCAM_FOPENFAILED, E_XDCAM_FCREATEFAILED));
		}

		public void PutFile(string localFile, string remoteFile)
		{
			StartRequest(() =>
			{
				int hr = Copy(localFile, Local(remoteFile), 0, -1, E_XDCAM_FOPENFAILED, E_XDCAM_FWRITEFAILED);
				if (hr == S_OK && Regex.IsMatch(remoteFile, @"^/?Clip/[^/]+\.MXF$", RegexOptions.IgnoreCase))
					AddToIndex(Local(remoteFile));
				return hr;
			});
		}

		/// <summary>
		/// Records a received clip in the disc's index as the deck does: its name, the UMID the file
		/// holds (a new one when it holds none), the rate its metadata names (else the disc's last
		/// clip's, else 29.97p) and its length in frames.
		/// </summary>
		private void AddToIndex(string clipFile)
		{
			byte[] head = new byte[65536];
			int count;
			using (FileStream f = File.OpenRead(clipFile))
				count = f.Read(head, 0, head.Length);
			string umid = "0D4313000000" + Guid.NewGuid().ToString("N").ToUpperInvariant();
			for (int i = 0; i + 32 <= count; i++)
			{
				if (head[i] == 0x06 && head[i + 1] == 0x0A && head[i + 2] == 0x2B && head[i + 3] == 0x34 && head[i + 12] == 0x13)
				{
					umid = BitConverter.ToString(head, i + 10, 22).Replace("-", "");
					break;
				}
			}
			Match fps = Regex.Match(Encoding.ASCII.GetString(head, 0, count), "formatFps=\"([^\"]+)\"");
			string indexPath = Path.Combine(Root, "INDEX.XML");
			lock (s_decks)
			{
				XmlDocument doc = new XmlDocument();
				if (File.Exists(indexPath))
					doc.Load(indexPath);
				else
					doc.AppendChild(doc.CreateElement("indexFile"));
				string ns = doc.DocumentElement.NamespaceURI;
				XmlNode table = doc.GetElementsByTagName("clipTable")[0] ?? doc.DocumentElement.AppendChild(doc.CreateElement("clipTable", ns));
				XmlElement last = (XmlElement)table.SelectSingleNode("*[local-name()='clip'][last()]");
				XmlElement clip = doc.CreateElement("clip", ns);
				clip.SetAttribute("clipId", Path.GetFileNameWithoutExtension(clipFile));
				clip.SetAttribute("umid", umid);
				clip.SetAttribute("fps", fps.Success ? fps.Groups[1].Value : last != null ? last.GetAttribute("fps") : "29.97p");
				clip.SetAttribute("dur", ((new FileInfo(clipFile).Length + FrameBytes - 1) / FrameBytes).ToString());
				table.AppendChild(clip);
				doc.Save(indexPath);
			}
		}

		public void GetFileSizeInBytes(string remoteFile)
		{
			StartRequest(() =>
			{
				FileInfo fi = new FileInfo(Local(remoteFile));
				if (!fi.Exists) return E_XDCAM_FOPENFAILED;
				lock (m_lock) m_total = fi.Length;
				return S_OK;
			});
		}

		public void EnumDirectoryFiles(string relativeDiscPath, string searchPattern)
		{
			StartRequest(() =>
			{
				string dir = Local(relativeDiscPath);
				List<KeyValuePair<string, long>> infos = new List<KeyValuePair<string, long>>();
				if (Directory.Exists(dir))
				{
					foreach (string f in Directory.GetFiles(dir, searchPattern))
						infos.Add(new KeyValuePair<string, long>(Path.GetFileName(f), new FileInfo(f).Length));
				}
				lock (m_lock) m_fileInfos = infos;
				return S_OK;
			});
		}

		public void CreateDirectory(string remoteDir)
		{
			StartRequest(() =>
			{
				Directory.CreateDirectory(Local(remoteDir));
				return S_OK;
			});
		}

		public void RemoveDirectory(string remoteDir)
		{
			StartRequest(() =>
			{
				string dir = Local(remoteDir);
				if (!Directory.Exists(dir) || Directory.GetFileSystemEntries(dir).Length > 0) return E_FAIL;
				Directory.Delete(dir);
				return S_OK;
			});
		}

		public void DeleteFile(string remoteFile)
		{
			StartRequest(() =>
			{
				string f = Local(remoteFile);
				if (!File.Exists(f)) return E_XDCAM_FOPENFAILED;
				File.Delete(f);
				return S_OK;
			});
		}
	}
}

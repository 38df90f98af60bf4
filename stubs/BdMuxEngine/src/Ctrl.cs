// Stand-in for the controller of the native Blu-ray muxer engine (CCtrl_Main and its types).
// It reads a job XML, checks what it can, and runs three phases on a thread: stream mux (copies
// each clip into BDMV/STREAM), database (writes plain-text CLIPINF, PLAYLIST, MovieObject and index
// files) and file system (packs the BDMV tree into one plain image file, disc.img). It reports
// progress through the callback, filtered by the event flags, and ends with DONE or an error.
//
// Job XML:
//   <BdMuxJob version="1.0">
//     <Output dir="out" />                       (relative paths are taken from the XML's folder)
//     <Clip id="00001" file="clip1.m2ts" />      (one or more)
//   </BdMuxJob>
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Xml;
using MuxCommon;

namespace Ctrl
{
    [Flags]
    public enum MuxEvent
    {
        Evt_NULL = 0x00000000,
        Evt_status_file_perc_ts = 0x00000001,
        Evt_status_file_perc_fs = 0x00000002,
        Evt_status_file_done_ts = 0x00000004,
        Evt_status_file_done_db = 0x00000008,
        Evt_status_file_done_fs = 0x00000010,
        Evt_status_proc_done_ts = 0x00000020,
        Evt_status_proc_done_db = 0x00000040,
        Evt_status_proc_done_fs = 0x00000080,
        Evt_status_done_mux = 0x00000100,
        Evt_error_mux = 0x00000200,
        Evt_warning_mux = 0x00000400,
    }

    [Serializable]
    public struct StatusMsg
    {
        public MessageType MsgType;
        public MuxStatusCode StatusNum;
        public float Perc;
        public string pFileName;
        public string pMsgStr;
        public string pMsgStr2;
    }

    public delegate int CallBackFunc(StatusMsg msg);

    public class CCtrl_Main
    {
        public const string SchemaVersion = "1.0";
        public const string ImageFileName = "disc.img";
        private const int ChunkSize = 64 * 1024;
        // Pause between chunks, so that a job takes some time as the real muxer does.
        private const int ChunkDelay = 5;

        private readonly object m_Lock = new object();
        private readonly ManualResetEvent m_Running = new ManualResetEvent(true);
        private bool m_fActive;
        private bool m_fPaused;
        private volatile bool m_fCancel;
        private bool m_fHasStatus;
        private StatusMsg m_LastStatus;
        private CallBackFunc m_CallBack;
        private MuxEvent m_Events;

        private class MuxException : Exception
        {
            public readonly MuxStatusCode Code;
            public readonly string FileName;
            public MuxException(MuxStatusCode code, string fileName, string message) : base(message)
            {
                Code = code;
                FileName = fileName;
            }
        }

        private class Clip
        {
            public string Id;
            public string File;
        }

        // Returns at once; the job runs on its own thread and reports through callBack.
        public MuxStatusCode Start(string fileName, CallBackFunc callBack, MuxEvent events)
        {
            lock (m_Lock)
            {
                if (m_fActive)
                    return MuxStatusCode.eCode_E_MUX_ACTIVE;
                m_fActive = true;
                m_fPaused = false;
                m_fCancel = false;
                m_fHasStatus = false;
                m_Running.Set();
                m_CallBack = callBack;
                m_Events = events;
            }
            Thread thread = new Thread(() => Run(fileName));
            thread.IsBackground = true;
            thread.Start();
            return MuxStatusCode.eCode_S_SUCCESS;
        }

        public MuxStatusCode Cancel()
        {
            lock (m_Lock)
            {
                if (!m_fActive)
                    return MuxStatusCode.eCode_E_NO_MUX;
                m_fCancel = true;
                m_fPaused = false;
                m_Running.Set();
            }
            return MuxStatusCode.eCode_S_SUCCESS;
        }

        public MuxStatusCode Pause()
        {
            lock (m_Lock)
            {
                if (!m_fActive)
                    return MuxStatusCode.eCode_E_NO_MUX;
                if (m_fPaused)
                    return MuxStatusCode.eCode_E_PAUSED;
                m_fPaused = true;
                m_Running.Reset();
            }
            return MuxStatusCode.eCode_S_SUCCESS;
        }

        public MuxStatusCode Resume()
        {
            lock (m_Lock)
            {
                if (!m_fActive)
                    return MuxStatusCode.eCode_E_NO_MUX;
                if (!m_fPaused)
                    return MuxStatusCode.eCode_E_NOT_PAUSED;
                m_fPaused = false;
                m_Running.Set();
            }
            return MuxStatusCode.eCode_S_SUCCESS;
        }

        // Copies the latest status of the job into msg; false when the job has reported nothing yet.
        public bool GetStatus(ref StatusMsg msg)
        {
            lock (m_Lock)
            {
                msg = m_LastStatus;
                return m_fHasStatus;
            }
        }

        private void Run(string fileName)
        {
            StatusMsg last;
            try
            {
                List<Clip> clips;
                string outDir = Load(fileName, out clips);
                List<string> streams = MuxStreams(outDir, clips);
                WriteDatabase(outDir, clips, streams);
                WriteImage(outDir);
                last = Msg(MessageType.Status, MuxStatusCode.eCode_S_DONE, 100, outDir, "Muxing done.", null);
                Finish(MuxEvent.Evt_status_done_mux, last);
            }
            catch (MuxException e)
            {
                last = Msg(MessageType.Error, e.Code, 0, e.FileName, e.Message, null);
                Finish(MuxEvent.Evt_error_mux, last);
            }
            catch (IOException e)
            {
                last = Msg(MessageType.Error, MuxStatusCode.eCode_E_IO, 0, null, e.Message, null);
                Finish(MuxEvent.Evt_error_mux, last);
            }
            catch (Exception e)
            {
                last = Msg(MessageType.Error, MuxStatusCode.eCode_E_EXCEPTION, 0, null, e.Message, e.GetType().Name);
                Finish(MuxEvent.Evt_error_mux, last);
            }
        }

        // Reads and checks the job; returns the output folder.
        private string Load(string fileName, out List<Clip> clips)
        {
            if (string.IsNullOrEmpty(fileName))
                throw new MuxException(MuxStatusCode.eCode_E_EMPTY_FILENAME, fileName, "No job file given.");
            if (!File.Exists(fileName))
                throw new MuxException(MuxStatusCode.eCode_E_IO, fileName, "Job file not found.");
            XmlDocument doc = new XmlDocument();
            try
            {
                doc.Load(fileName);
            }
            catch (XmlException e)
            {
                throw new MuxException(MuxStatusCode.eCode_E_INVALID_XML, fileName, e.Message);
            }
            XmlElement root = doc.DocumentElement;
            if (root.Name != "BdMuxJob")
                throw new MuxException(MuxStatusCode.eCode_E_XML_VALIDATION, fileName, "Root element is not BdMuxJob.");
            if (root.GetAttribute("version") != SchemaVersion)
                throw new MuxException(MuxStatusCode.eCode_E_XML_SCHEMA_VERSION, fileName, "Schema version is not " + SchemaVersion + ".");
            string baseDir = Path.GetDirectoryName(Path.GetFullPath(fileName));
            XmlElement output = root["Output"];
            if (output == null || output.GetAttribute("dir").Length == 0)
                throw new MuxException(MuxStatusCode.eCode_E_XML_VALIDATION, fileName, "No output folder given.");
            string outDir = Path.Combine(baseDir, output.GetAttribute("dir"));

            clips = new List<Clip>();
            HashSet<string> ids = new HashSet<string>();
            foreach (XmlElement item in root.GetElementsByTagName("Clip"))
            {
                Clip clip = new Clip();
                clip.Id = item.GetAttribute("id");
                clip.File = item.GetAttribute("file");
                if (clip.Id.Length == 0)
                    throw new MuxException(MuxStatusCode.eCode_E_XML_VALIDATION, fileName, "A clip has no id.");
                if (!ids.Add(clip.Id))
                    throw new MuxException(MuxStatusCode.eCode_E_CTRL_XML_VALUE_DUPLICATE, clip.Id, "Clip id used twice.");
                if (clip.File.Length == 0)
                    throw new MuxException(MuxStatusCode.eCode_E_EMPTY_FILENAME, clip.Id, "A clip has no file.");
                clip.File = Path.Combine(baseDir, clip.File);
                if (!File.Exists(clip.File))
                    throw new MuxException(MuxStatusCode.eCode_E_CTRL_XML_NOT_FOUND_CLIP_FILENAME, clip.File, "Clip file not found.");
                clips.Add(clip);
            }
            if (clips.Count == 0)
                throw new MuxException(MuxStatusCode.eCode_E_XML_INVALID_ITEMCOUNT, fileName, "The job has no clip.");
            return outDir;
        }

        // Phase 1: stream mux, one stream file per clip.
        private List<string> MuxStreams(string outDir, List<Clip> clips)
        {
            string streamDir = Path.Combine(outDir, "BDMV", "STREAM");
            Directory.CreateDirectory(streamDir);
            List<string> streams = new List<string>();
            for (int i = 0; i < clips.Count; i++)
            {
                Clip clip = clips[i];
                string target = Path.Combine(streamDir, clip.Id + ".m2ts");
                using (FileStream src = File.OpenRead(clip.File))
                using (FileStream dst = File.Create(target))
                {
                    long length = src.Length;
                    if (length == 0)
                        throw new MuxException(MuxStatusCode.eCode_E_TS_INVALID_INPUT, clip.File, "Clip file is empty.");
                    CopyChunks(src, dst, length, MuxEvent.Evt_status_file_perc_ts, MuxStatusCode.eCode_S_PROC_TS, target);
                }
                streams.Add(target);
                Report(MuxEvent.Evt_status_file_done_ts, Msg(MessageType.Status, MuxStatusCode.eCode_S_PROC_TS,
                    100f * (i + 1) / clips.Count, target, "Stream file written.", clip.File));
            }
            Report(MuxEvent.Evt_status_proc_done_ts, Msg(MessageType.Status, MuxStatusCode.eCode_S_DONE_TS, 100, streamDir, "Stream mux done.", null));
            return streams;
        }

        // Phase 2: database files describing the clips and one playlist playing them in order.
        private void WriteDatabase(string outDir, List<Clip> clips, List<string> streams)
        {
            string bdmv = Path.Combine(outDir, "BDMV");
            Directory.CreateDirectory(Path.Combine(bdmv, "CLIPINF"));
            Directory.CreateDirectory(Path.Combine(bdmv, "PLAYLIST"));
            List<KeyValuePair<string, string>> files = new List<KeyValuePair<string, string>>();
            StringBuilder playlist = new StringBuilder();
            for (int i = 0; i < clips.Count; i++)
            {
                long size = new FileInfo(streams[i]).Length;
                files.Add(new KeyValuePair<string, string>(Path.Combine(bdmv, "CLIPINF", clips[i].Id + ".clpi"),
                    "clip " + clips[i].Id + "\nstream " + clips[i].Id + ".m2ts\nsize " + size + "\n"));
                playlist.Append("item " + clips[i].Id + "\n");
            }
            files.Add(new KeyValuePair<string, string>(Path.Combine(bdmv, "PLAYLIST", "00000.mpls"), playlist.ToString()));
            files.Add(new KeyValuePair<string, string>(Path.Combine(bdmv, "MovieObject.bdmv"), "object 0 play 00000\n"));
            files.Add(new KeyValuePair<string, string>(Path.Combine(bdmv, "index.bdmv"), "first object 0\ntitle 1 object 0\n"));
            for (int i = 0; i < files.Count; i++)
            {
                CheckPoint();
                File.WriteAllText(files[i].Key, files[i].Value);
                Report(MuxEvent.Evt_status_file_done_db, Msg(MessageType.Status, MuxStatusCode.eCode_S_PROC_DB,
                    100f * (i + 1) / files.Count, files[i].Key, "Database file written.", null));
            }
            Report(MuxEvent.Evt_status_proc_done_db, Msg(MessageType.Status, MuxStatusCode.eCode_S_DONE_DB, 100, bdmv, "Database done.", null));
        }

        // Phase 3: file system, every file of BDMV packed into one image: per file a line
        // "<relative path>\t<size>\n" followed by its bytes.
        private void WriteImage(string outDir)
        {
            string bdmv = Path.Combine(outDir, "BDMV");
            string image = Path.Combine(outDir, ImageFileName);
            string[] files = Directory.GetFiles(bdmv, "*", SearchOption.AllDirectories);
            Array.Sort(files, StringComparer.Ordinal);
            long total = 0;
            foreach (string file in files)
                total += new FileInfo(file).Length;
            using (FileStream dst = File.Create(image))
            {
                long done = 0;
                foreach (string file in files)
                {
                    string rel = file.Substring(outDir.Length).TrimStart(Path.DirectorySeparatorChar).Replace(Path.DirectorySeparatorChar, '/');
                    using (FileStream src = File.OpenRead(file))
                    {
                        byte[] header = Encoding.UTF8.GetBytes(rel + "\t" + src.Length + "\n");
                        dst.Write(header, 0, header.Length);
                        done += CopyChunks(src, dst, total, MuxEvent.Evt_status_file_perc_fs, MuxStatusCode.eCode_S_PROC_FS, image, done);
                    }
                }
            }
            Report(MuxEvent.Evt_status_file_done_fs, Msg(MessageType.Status, MuxStatusCode.eCode_S_PROC_FS, 100, image, "Image file written.", null));
            Report(MuxEvent.Evt_status_proc_done_fs, Msg(MessageType.Status, MuxStatusCode.eCode_S_DONE_FS, 100, image, "File system done.", null));
        }

        // Copies src to dst in chunks, reporting the percentage of total after each chunk.
        private long CopyChunks(Stream src, Stream dst, long total, MuxEvent evt, MuxStatusCode code, string target, long done = 0)
        {
            byte[] buffer = new byte[ChunkSize];
            long copied = 0;
            int read;
            while (true)
            {
                CheckPoint();
                read = src.Read(buffer, 0, buffer.Length);
                if (read <= 0)
                    break;
                dst.Write(buffer, 0, read);
                copied += read;
                Thread.Sleep(ChunkDelay);
                Report(evt, Msg(MessageType.Status, code, total == 0 ? 100 : 100f * (done + copied) / total, target, null, null));
            }
            return copied;
        }

        // Waits while paused; ends the job when cancelled.
        private void CheckPoint()
        {
            m_Running.WaitOne();
            if (m_fCancel)
                throw new MuxException(MuxStatusCode.eCode_E_ABORTED, null, "Muxing cancelled.");
        }

        private static StatusMsg Msg(MessageType type, MuxStatusCode code, float perc, string file, string text, string secondText)
        {
            StatusMsg msg = new StatusMsg();
            msg.MsgType = type;
            msg.StatusNum = code;
            msg.Perc = perc;
            msg.pFileName = file;
            msg.pMsgStr = text;
            msg.pMsgStr2 = secondText;
            return msg;
        }

        private void Report(MuxEvent evt, StatusMsg msg)
        {
            CallBackFunc callBack;
            lock (m_Lock)
            {
                m_LastStatus = msg;
                m_fHasStatus = true;
                callBack = ((m_Events & evt) != 0) ? m_CallBack : null;
            }
            if (callBack != null)
                callBack(msg);
        }

        // The job is over before its last event goes out, so the receiver may start the next one.
        private void Finish(MuxEvent evt, StatusMsg msg)
        {
            lock (m_Lock)
            {
                m_fActive = false;
                m_fPaused = false;
                m_Running.Set();
            }
            Report(evt, msg);
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using EditorHost;
using Sony.Vegas;

namespace Tests.P007
{
    /// <summary>
    /// One editor (the host stand-in) in an application domain of its own, started with the Pro
    /// edition set by the test, as the relink command's module is loaded only for that edition.
    /// The project is built through the object model; the command is invoked through the editor
    /// as its menu did, with a DialogDriver answering the message boxes and the folder picker.
    /// </summary>
    public class RelinkSession : Tests.HOST.EditorDomainSession
    {
        /// <summary>Where a proxy's custom data holds its original's UMID (the command's key).</summary>
        public static readonly Guid ProxyUMIDKey = new Guid("a420cccb-1d01-4081-94b7-b585302df8ad");

        public static RelinkSession Create(string work, out AppDomain domain)
        {
            RelinkSession session = Create<RelinkSession>("P007Relink", out domain);
            session.Start(true, Path.Combine(work, "appdata"));
            return session;
        }

        /// <summary>A UMID as a camera writes it: SMPTE label, length 0x13, instance, material number.</summary>
        public static byte[] NewUMID()
        {
            byte[] umid = new byte[32];
            new byte[] { 0x06, 0x0A, 0x2B, 0x34, 0x01, 0x01, 0x01, 0x05, 0x01, 0x01, 0x0D, 0x20, 0x13 }.CopyTo(umid, 0);
            Guid.NewGuid().ToByteArray().CopyTo(umid, 16);
            return umid;
        }

        /// <summary>An .mxf file with the UMID in its header, where the editor reads it.</summary>
        public static void WriteMxf(string path, byte[] umid)
        {
            using (FileStream f = File.Create(path)) {
                f.Write(new byte[] { 0x06, 0x0E, 0x2B, 0x34, 0x02, 0x05, 0x01, 0x01, 0x0D, 0x01, 0x02, 0x01, 0x01, 0x02, 0x04, 0x00 }, 0, 16);
                f.Write(new byte[40], 0, 40);
                f.Write(umid, 0, umid.Length);
                f.Write(new byte[64], 0, 64);
            }
        }

        /// <summary>A video event on a new track using the file; a proxy's custom data names its original.</summary>
        public void AddClip(string file, byte[] originalUMID)
        {
            File.WriteAllBytes(file, new byte[16]);
            Project project = myVegas.Project;
            Media media = project.MediaPool.AddMedia(file);
            if (null != originalUMID)
                media.CustomData.SetBytes(ProxyUMIDKey, originalUMID);
            VideoTrack track = new VideoTrack(project, -1, null);
            project.Tracks.Add(track);
            VideoEvent evt = track.AddVideoEvent(Timecode.FromSeconds(0), Timecode.FromSeconds(1));
            evt.AddTake(media.GetVideoStreamByIndex(0), true);
        }

        /// <summary>The file of each take, event by event (one take each here).</summary>
        public string[] TakeFiles()
        {
            List<string> files = new List<string>();
            foreach (Track track in myVegas.Project.Tracks)
                foreach (TrackEvent evt in track.Events)
                    foreach (Take take in evt.Takes)
                        files.Add(take.Media.FilePath);
            return files.ToArray();
        }

        public string[] PoolFiles()
        {
            List<string> files = new List<string>();
            foreach (Media media in myVegas.Project.MediaPool)
                files.Add(media.FilePath);
            files.Sort();
            return files.ToArray();
        }

        /// <summary>
        /// Invokes a command by its full name, as the editor invoked its hidden commands (these
        /// modules' commands are kept off menus, toolbars and key bindings), with the user's answers in order:
        /// a button text for a message box, "folder:PATH" for the folder picker. Returns the
        /// message box texts; unanswered steps or unexpected dialogs show up in the result.
        /// </summary>
        public string[] Invoke(string commandName, params string[] answers)
        {
            List<string> result;
            using (DialogDriver driver = new DialogDriver()) {
                foreach (string answer in answers)
                    if (answer.StartsWith("folder:"))
                        driver.PickFolder(answer.Substring(7));
                    else
                        driver.Answer(answer);
                myEditor.DomainManager.InvokeCustomCmdByName(commandName);
                result = new List<string>(driver.Shown);
                if (0 < driver.StepsLeft)
                    result.Add("unanswered: " + driver.StepsLeft);
            }
            foreach (string line in myEditor.Log)
                if (line.StartsWith("error"))
                    result.Add(line);
            return result.ToArray();
        }
    }
}

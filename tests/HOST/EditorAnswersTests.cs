using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Sony.Vegas;
using Xunit;

namespace Tests.HOST
{
    /// <summary>
    /// What the editor stand-in answers a job: its process ends with its window and the capture
    /// window's settings outlive it, values computed from the project and the media, a script's
    /// media custom data.
    /// </summary>
    public class EditorAnswersTests
    {
        static int RunEditor(string args)
        {
            string exe = Path.Combine(Path.GetDirectoryName(typeof(EditorAnswersTests).Assembly.Location), "EditorHost.exe");
            ProcessStartInfo psi = new ProcessStartInfo(File.Exists("/usr/bin/mono") ? "/usr/bin/mono" : "mono", "\"" + exe + "\" " + args);
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = true;
            using (Process p = Process.Start(psi)) {
                p.BeginOutputReadLine();
                if (!p.WaitForExit(120000)) {
                    p.Kill();
                    Assert.True(false, "the editor did not end");
                }
                return p.ExitCode;
            }
        }

        [Fact]
        public void Exit_with_the_capture_window_open_ends_the_process_and_its_settings_outlive_it()
        {
            string appData = HostDomain.NewAppData();
            string args = "-APPDATA:" + appData + " -DOCKVIEW:Sony.Vegas.CaptureDockWnd -EXIT";
            Assert.Equal(0, RunEditor(args));
            // The capture window closed with the editor and saved its settings; a preroll changed
            // there is read at the next start (and saved again at its end).
            string settings = Path.Combine(HostDomain.UserFolder(appData, ""), "Capture.settings");
            File.WriteAllText(settings, File.ReadAllText(settings).Replace("<PrerollSeconds>5<", "<PrerollSeconds>9<"));
            Assert.Equal(0, RunEditor(args));
            Assert.Contains("<PrerollSeconds>9<", File.ReadAllText(settings));
        }

        /// <summary>A WAV file's header with one channel and no samples.</summary>
        static void WriteMonoWav(string path)
        {
            using (BinaryWriter w = new BinaryWriter(File.Create(path))) {
                w.Write("RIFF".ToCharArray()); w.Write(36); w.Write("WAVE".ToCharArray());
                w.Write("fmt ".ToCharArray()); w.Write(16); w.Write((short)1); w.Write((short)1);
                w.Write(48000); w.Write(96000); w.Write((short)2); w.Write((short)16);
                w.Write("data".ToCharArray()); w.Write(0);
            }
        }

        [Fact]
        public void Envelope_neutral_media_channels_and_loop_fields_are_computed()
        {
            string root = HostDomain.NewAppData();
            string video = Path.Combine(root, "v.avi"), wav = Path.Combine(root, "a.wav");
            File.WriteAllBytes(video, new byte[4096]);
            WriteMonoWav(wav);
            AppDomain domain;
            AnswersSession s = EditorDomainSession.Create<AnswersSession>("HostAnswers", out domain);
            try {
                s.Start(true, root);
                // An FCP 7 export read back: the video track's opacity stays full.
                s.Rebuild(video, wav);
                s.Export("fcp7", Path.Combine(root, "out.xml"));
                s.Import("fcp7", Path.Combine(root, "out.xml"));
                Assert.Equal(new[] { "1" }, s.VideoOpacities());
                // A Pro Tools export of a mono WAV: one mono AIFF, one track.
                s.Rebuild(video, wav);
                string log = s.Export("protools", Path.Combine(root, "pt.aaf"));
                Assert.True(File.Exists(Path.Combine(root, "pt.aaf")), log);
                s.Import("aaf", Path.Combine(root, "pt.aaf"));
                Assert.Equal(new[] { "audio 0 100 0 0 0 a0.aif" }, s.Describe().Where(l => l.StartsWith("audio")).ToArray());
                // The loop's start, then its length: each keeps the other.
                Assert.Equal("2000+3000", s.LoopAfterStartThenLength(2, 3));
            } finally {
                AppDomain.Unload(domain);
            }
        }

        [Fact]
        public void Media_custom_data_set_by_a_script_is_saved_and_opened_with_the_project()
        {
            string appData = HostDomain.NewAppData();
            string media = Path.Combine(appData, "m.wav");
            WriteMonoWav(media);
            string project = Path.Combine(appData, "p.ehproj");
            const string Script = "using System; using Sony.Vegas; public class EntryPoint {{ public void FromVegas(Vegas vegas) {{ {0} }} }}";
            const string Id = "new Guid(\"3f2a9c1e-5b7d-4e60-8a14-c2d9e0f1b3a7\")";
            using (HostDomain d = new HostDomain()) {
                d.Session.Start(appData, false);
                Assert.True(d.Session.RunScriptText(string.Format(Script,
                    "vegas.Project.MediaPool.AddMedia(@\"" + media + "\").CustomData.SetObject(" + Id + ", \"kept\");"), false));
                Assert.True(d.Session.SaveProject(project));
                Assert.True(d.Session.NewProject());
                Assert.True(d.Session.OpenProject(project));
                Assert.True(d.Session.RunScriptText(string.Format(Script,
                    "foreach (Media m in vegas.Project.MediaPool) vegas.Project.Markers.Add(new Marker(Timecode.FromSeconds(1), (string)m.CustomData.GetObject(" + Id + ")));"), false));
                Assert.Equal("marker 'kept' 1000; ", d.Session.Describe());
            }
        }
    }

    /// <summary>009's interchange session, with what a test reads back of the project and the transport.</summary>
    public class AnswersSession : Tests.P009.InterchangeSession
    {
        public void Rebuild(string videoFile, string audioFile)
        {
            myVegas.NewProject(false, false);
            BuildProject(videoFile, audioFile);
        }

        /// <summary>The distinct values of the video tracks' opacity envelope points.</summary>
        public string[] VideoOpacities()
        {
            return myVegas.Project.Tracks.Where(t => t.IsVideo()).SelectMany(t => t.Envelopes.Cast<Envelope>())
                .Where(e => EnvelopeType.Composite == e.Type).SelectMany(e => e.Points.Cast<EnvelopePoint>())
                .Select(p => p.Y.ToString(System.Globalization.CultureInfo.InvariantCulture)).Distinct().ToArray();
        }

        /// <summary>Sets the loop's start, then its length: "start+length" in ms as read back.</summary>
        public string LoopAfterStartThenLength(double start, double length)
        {
            myVegas.Transport.LoopRegionStart = Timecode.FromSeconds(start);
            myVegas.Transport.LoopRegionLength = Timecode.FromSeconds(length);
            return myVegas.Transport.LoopRegionStart.ToMilliseconds() + "+" + myVegas.Transport.LoopRegionLength.ToMilliseconds();
        }
    }
}

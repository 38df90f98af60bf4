using System;
using System.Diagnostics;
using System.IO;
using Sony.Vegas;
using Xunit;

namespace Tests.HOST
{
    /// <summary>
    /// The editor stand-in's jobs: start, DomainManager, command modules, custom commands, scripts,
    /// dock windows, host events, render, progress manager. Each runs the stand-in and 020's own
    /// code in a fresh domain.
    /// </summary>
    public class EditorHostTests
    {
        const string AddTrackScript = @"
using Sony.Vegas;
public class EntryPoint {
    public void FromVegas(Vegas vegas) {
        VideoTrack track = vegas.Project.AddVideoTrack();
        track.Name = ""Script track"";
        track.AddVideoEvent(Timecode.FromSeconds(2), Timecode.FromSeconds(3)).Name = ""Script event"";
        vegas.Project.Markers.Add(new Marker(Timecode.FromSeconds(4), ""Script marker""));
    }
}";

        static string WriteScript(string dir, string name, string text)
        {
            string path = Path.Combine(dir, name);
            File.WriteAllText(path, text);
            return path;
        }

        [Fact]
        public void Start_command_runs_a_script_job_headless_and_saves_the_project()
        {
            string appData = HostDomain.NewAppData();
            string script = WriteScript(appData, "s.cs", AddTrackScript);
            string project = Path.Combine(appData, "p.ehproj");
            string exe = Path.Combine(Path.GetDirectoryName(typeof(EditorHostTests).Assembly.Location), "EditorHost.exe");
            ProcessStartInfo psi = new ProcessStartInfo(File.Exists("/usr/bin/mono") ? "/usr/bin/mono" : "mono",
                string.Format("\"{0}\" -APPDATA:{1} -LIST -SCRIPT:{2} -PRINT -SAVE:{3} -EXIT", exe, appData, script, project));
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = true;
            using (Process p = Process.Start(psi)) {
                string output = p.StandardOutput.ReadToEnd();
                Assert.True(p.WaitForExit(120000));
                Assert.Equal(0, p.ExitCode);
                Assert.Contains("DomainManager initialised", output);
                Assert.Contains("track 0 Video 'Script track': 1 event(s)", output);
                Assert.Contains("Marker 'Script marker' at 00:00:04.000", output);
            }
            Assert.Contains("Script event", File.ReadAllText(project));
        }

        [Fact]
        public void Script_changes_the_project_and_the_change_reads_back_saves_opens_and_undoes()
        {
            string appData = HostDomain.NewAppData();
            using (HostDomain d = new HostDomain()) {
                d.Session.Start(appData, false);
                Assert.True(d.Session.RunScript(WriteScript(appData, "s.cs", AddTrackScript)));
                string expected = "Video 'Script track': 'Script event' 2000+3000; marker 'Script marker' 4000; ";
                Assert.Equal(expected, d.Session.Describe());

                string project = Path.Combine(appData, "p.ehproj");
                Assert.True(d.Session.SaveProject(project));
                Assert.True(d.Session.NewProject());
                Assert.Equal("", d.Session.Describe());
                Assert.True(d.Session.OpenProject(project));
                Assert.Equal(expected, d.Session.Describe());

                // The whole script ran in one undo block.
                Assert.True(d.Session.RunScript(WriteScript(appData, "s2.cs", AddTrackScript)));
                Assert.True(d.Session.Undo());
                Assert.Equal(expected, d.Session.Describe());
            }
        }

        [Fact]
        public void Script_with_a_compile_error_is_reported_and_changes_nothing()
        {
            string appData = HostDomain.NewAppData();
            string bad = WriteScript(appData, "bad.cs", "using Sony.Vegas;\npublic class EntryPoint {\n public void FromVegas(Vegas vegas) {\n  vegas.Project.NoSuchThing();\n }\n}\n");
            using (HostDomain d = new HostDomain()) {
                d.Session.Start(appData, false);
                Assert.False(d.Session.RunScript(bad));
                string[] errors = d.Session.CompilerErrors();
                Assert.Single(errors);
                Assert.Contains("bad.cs(4)", errors[0]);
                Assert.Contains("NoSuchThing", errors[0]);
                Assert.Equal("", d.Session.Describe());
            }
        }

        [Fact]
        public void Extension_modules_register_commands_in_the_editors_id_range_and_menus()
        {
            string appData = HostDomain.NewAppData();
            HostDomain.InstallModules(appData);
            using (HostDomain d = new HostDomain()) {
                d.Session.Start(appData, true);
                // Edit, View, Tools roots in that order, leaf commands only, ids from the editor's
                // range; the Web command and the module that returns no commands add nothing.
                // (Internal modules in bin/ may add commands of their own.)
                string[] mine = d.Session.Commands("Test");
                Assert.Equal(2, mine.Length);
                Assert.EndsWith(" View View.TestDock", mine[0]);
                Assert.EndsWith(" Tools Tools.TestModule.Mark", mine[1]);
                uint view = uint.Parse(mine[0].Split(' ')[0]), tools = uint.Parse(mine[1].Split(' ')[0]);
                Assert.True(EditorHost.Editor.FirstCustomCommandID <= view && view < tools && tools < EditorHost.Editor.LastCustomCommandID);
                Assert.Empty(d.Session.Commands("Upload"));
                Assert.Contains("TestModule[Mark;];", d.Session.Menu(CommandCategory.Tools));
                Assert.Matches("^[^;]+\\(grayed\\);$", d.Session.Menu(CommandCategory.Edit));
            }
        }

        [Fact]
        public void Custom_commands_invoke_by_name_and_by_id()
        {
            string appData = HostDomain.NewAppData();
            HostDomain.InstallModules(appData);
            using (HostDomain d = new HostDomain()) {
                d.Session.Start(appData, true);
                Assert.True(d.Session.Invoke("Tools.TestModule.Mark"));
                Assert.True(d.Session.Invoke(d.Session.CommandID("Tools.TestModule.Mark").ToString()));
                d.Session.Invoke("Tools.NoSuchCommand");
                Assert.Equal("marker 'from module' 1000; marker 'from module' 1000; ", d.Session.Describe());
            }
        }

        [Fact]
        public void Without_an_edition_the_extension_folders_and_script_menu_are_not_scanned()
        {
            string appData = HostDomain.NewAppData();
            HostDomain.InstallModules(appData);
            WriteScript(HostDomain.UserFolder(appData, "Script Menu"), "AddTrack.cs", AddTrackScript);
            using (HostDomain d = new HostDomain()) {
                d.Session.Start(appData, false);
                Assert.Empty(d.Session.Commands("Test"));
                Assert.Empty(d.Session.Commands("Script"));
            }
        }

        [Fact]
        public void Script_menu_lists_the_scripts_and_its_command_runs_one()
        {
            string appData = HostDomain.NewAppData();
            WriteScript(HostDomain.UserFolder(appData, "Script Menu"), "AddTrack.cs", AddTrackScript);
            using (HostDomain d = new HostDomain()) {
                d.Session.Start(appData, true);
                string[] scripts = d.Session.Commands("Script");
                Assert.Single(scripts);
                Assert.EndsWith(" Script Script.AddTrack", scripts[0]);
                Assert.True(d.Session.Invoke("Script.AddTrack"));
                Assert.StartsWith("Video 'Script track'", d.Session.Describe());
            }
        }

        [Fact]
        public void Dock_window_opens_and_its_saved_state_is_restored_at_the_next_start()
        {
            string appData = HostDomain.NewAppData();
            HostDomain.InstallModules(appData);
            using (HostDomain d = new HostDomain()) {
                d.Session.Start(appData, true);
                Assert.True(d.Session.Invoke("View.TestDock"));
                Assert.Equal(new string[] { "TestDock Floating 10,20,300,200" }, d.Session.DockWindows());
                d.Session.MoveDockWindow("TestDock", 40, 50, 320, 240);
                Assert.True(d.Session.Close());
            }
            using (HostDomain d = new HostDomain()) {
                d.Session.Start(appData, true);
                // Reopened by its auto-load command, where it was.
                Assert.Equal(new string[] { "TestDock Floating 40,50,320,240" }, d.Session.DockWindows());
            }
        }

        [Fact]
        public void Capture_dock_window_opened_by_the_editor_loads_its_device()
        {
            using (HostDomain d = new HostDomain()) {
                d.Session.Start(HostDomain.NewAppData(), false);
                Assert.True(d.Session.OpenCaptureLoadsTheDeck());
            }
        }

        [Fact]
        public void Host_events_reach_subscribers_and_a_render_writes_the_events_and_reports_status()
        {
            string appData = HostDomain.NewAppData();
            string output = Path.Combine(appData, "out.txt");
            using (HostDomain d = new HostDomain()) {
                d.Session.Start(appData, false);
                d.Session.Subscribe();
                d.Session.AddVideoTrack("V");
                d.Session.AddEvent(0, 1, 2);
                Assert.Equal("Complete", d.Session.Render(output));
                Assert.Equal(new string[] { "TrackCountChanged", "RenderProgress 100", "RenderFinished Complete" }, d.Session.Events());
            }
            Assert.Contains("track 1 Video: 'ev' 00:00:01.000 - 00:00:03.000", File.ReadAllText(output));
        }

        [Fact]
        public void ProgressWorker_runs_on_the_progress_managers_thread()
        {
            using (HostDomain d = new HostDomain()) {
                d.Session.Start(HostDomain.NewAppData(), false);
                Assert.Equal("work on worker thread, completed", d.Session.RunProgressWorker());
            }
        }

        [Fact]
        public void Script_text_compiles_only_or_runs_and_changes_the_project()
        {
            using (HostDomain d = new HostDomain()) {
                d.Session.Start(HostDomain.NewAppData(), false);
                Assert.True(d.Session.RunScriptText(AddTrackScript, true));
                Assert.Equal("", d.Session.Describe());
                Assert.True(d.Session.RunScriptText(AddTrackScript, false));
                Assert.Equal("Video 'Script track': 'Script event' 2000+3000; marker 'Script marker' 4000; ", d.Session.Describe());
            }
        }

        [Fact]
        public void Script_config_names_the_main_class_and_reaches_the_script_as_its_settings()
        {
            string appData = HostDomain.NewAppData();
            string script = WriteScript(appData, "c.cs", @"
using System.Xml;
using Sony.Vegas;
public class FromConfig {
    public void FromVegas(Vegas vegas, string file, XmlDocument settings) {
        vegas.Project.AddVideoTrack().Name = settings.DocumentElement[""TrackName""].InnerText + "" "" + System.IO.Path.GetFileName(file);
    }
}");
            WriteScript(appData, "c.cs.config", "<ScriptSettings><MainClass>FromConfig</MainClass><TrackName>Configured</TrackName></ScriptSettings>");
            using (HostDomain d = new HostDomain()) {
                d.Session.Start(appData, false);
                Assert.True(d.Session.RunScript(script));
                Assert.Equal("Video 'Configured c.cs':; ", d.Session.Describe());
            }
        }

        [Fact]
        public void Script_adds_video_and_audio_effects_with_keyframes_presets_and_bypass()
        {
            string appData = HostDomain.NewAppData();
            string script = WriteScript(appData, "fx.cs", @"
using Sony.Vegas;
public class EntryPoint {
    public void FromVegas(Vegas vegas) {
        VideoTrack video = vegas.Project.AddVideoTrack();
        VideoEvent ev = video.AddVideoEvent(Timecode.FromSeconds(0), Timecode.FromSeconds(4));
        Effect blur = ev.Effects.AddEffect(vegas.VideoFX.GetChildByName(""Blur""));
        blur.Keyframes.Add(new Keyframe(Timecode.FromSeconds(2)));
        blur.CurrentPreset = blur.Presets[1];
        video.Effects.AddEffect(vegas.VideoFX.FindChildByUniqueID(blur.PlugIn.UniqueID)).Preset = ""Strong"";
        string delay = vegas.AudioFX.GetChildByName(""Delay"").UniqueID;
        vegas.Project.AddAudioTrack().Effects.AddEffect(vegas.AudioFX.FindChildByUniqueID(delay)).Bypass = true;
    }
}");
            string project = Path.Combine(appData, "p.ehproj");
            using (HostDomain d = new HostDomain()) {
                d.Session.Start(appData, false);
                Assert.True(d.Session.RunScript(script));
                Assert.True(d.Session.SaveProject(project));
            }
            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            doc.Load(project);
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            foreach (System.Xml.XmlElement fx in doc.GetElementsByTagName("effect")) {
                sb.AppendFormat("{0} on {1}: bypass {2} preset {3} keyframes", fx.GetAttribute("plugIn"), fx.ParentNode.Name, fx.GetAttribute("bypass"), fx.GetAttribute("currentPreset"));
                foreach (System.Xml.XmlElement kf in fx.GetElementsByTagName("keyframe"))
                    sb.Append(" ").Append(kf.GetAttribute("position"));
                sb.Append("; ");
            }
            Assert.Equal("Video FX/Blur on track: bypass 0 preset 2 keyframes 0; Video FX/Blur on event: bypass 0 preset 1 keyframes 0 20000000; " +
                "Audio FX/Delay on track: bypass 1 preset -1 keyframes 0; ", sb.ToString());
        }
    }
}

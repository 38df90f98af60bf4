using System;
using Tests.HOST;
using Xunit;

namespace Tests.P020
{
    /// <summary>
    /// Scripts run through ScriptHost in the editor stand-in, using 020's object model: compiler
    /// warnings, disposing the active project and effect equality.
    /// </summary>
    public class ScriptObjectModelTests
    {
        static bool Run(string body, out string describe)
        {
            string script = "using Sony.Vegas;\npublic class EntryPoint {\n public void FromVegas(Vegas vegas) {\n" + body + "\n }\n}\n";
            using (HostDomain d = new HostDomain()) {
                d.Session.Start(HostDomain.NewAppData(), false);
                bool ok = d.Session.RunScriptText(script, false);
                describe = d.Session.Describe();
                return ok;
            }
        }

        [Fact]
        public void A_script_with_only_a_warning_runs()
        {
            string describe;
            Assert.True(Run("#warning only a warning\n  vegas.Project.AddVideoTrack().Name = \"Warned\";", out describe));
            Assert.Equal("Video 'Warned':; ", describe);
        }

        [Fact]
        public void Disposing_the_active_project_leaves_it_usable()
        {
            string describe;
            Assert.True(Run("Project.ActiveProject.Dispose();\n  Project.ActiveProject.AddVideoTrack().Name = \"After\";", out describe));
            Assert.Equal("Video 'After':; ", describe);
        }

        [Fact]
        public void Detached_effects_compare_unequal_without_throwing()
        {
            string describe;
            Assert.True(Run(
                "PlugInNode fx = vegas.VideoFX.GetChild(0);\n" +
                "  vegas.Project.AddVideoTrack().Name = new Effect(fx).Equals(new Effect(fx)).ToString();", out describe));
            Assert.Equal("Video 'False':; ", describe);
        }
    }
}

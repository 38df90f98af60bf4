using System;
using System.IO;
using Sony.RaldaVo.Kernel;
using Sony.RaldaVo.Tools;
using Xunit;

namespace Tests.P012
{
    [Serializable]
    public class DialogState : PersistentState
    {
        public System.Drawing.Size LastSize = new System.Drawing.Size(400, 300);

        protected override string ConfigDataKey
        {
            get { return "DialogState"; }
        }
    }

    public class KernelTests
    {
        [Fact]
        public void PersistentStateSurvivesARestartOfItsRepository()
        {
            string root = Path.Combine(Path.GetTempPath(), "p012cfg-" + Guid.NewGuid().ToString("N"));
            string allUsers = Path.Combine(root, "all");
            string perUser = Path.Combine(root, "user");
            ConfigMgrFactory.InitializeRepository("P012Test", allUsers, perUser, false);
            IConfigMgr cm = ConfigMgrFactory.GetInstance("P012Test");
            DialogState state = (DialogState)PersistentState.Load(cm, ConfigAffinity.User, typeof(DialogState), "DialogState");
            Assert.Equal(new System.Drawing.Size(400, 300), state.LastSize);

            state.LastSize = new System.Drawing.Size(640, 480);
            state.Save(cm);
            cm.PushToPermanentStorage();
            ConfigMgrFactory.InitializeRepository("P012Test", allUsers, perUser, false);
            DialogState reread = (DialogState)PersistentState.Load(ConfigMgrFactory.GetInstance("P012Test"), ConfigAffinity.User, typeof(DialogState), "DialogState");
            ConfigMgrFactory.InitializeRepository("P012Test", allUsers, perUser, true);
            DialogState reset = (DialogState)PersistentState.Load(ConfigMgrFactory.GetInstance("P012Test"), ConfigAffinity.User, typeof(DialogState), "DialogState");

            Assert.Equal(new System.Drawing.Size(640, 480), reread.LastSize);
            Assert.True(File.Exists(Path.Combine(perUser, "P012Test.config")));
            Assert.Equal(new System.Drawing.Size(400, 300), reset.LastSize);
            Directory.Delete(root, true);
        }

        [Fact]
        public void AUmidReadFromTextMatchesTheSameUmidFromBytes()
        {
            // Label (material type 0x0D), length 0x13, instance, material number.
            string text = "060A2B34010101050101" + "0D43" + "13" + "000000" + "0123456789ABCDEF0123456789ABCDEF";
            UMID fromText = new UMID(text);
            byte[] bytes = fromText.ToByteArray();
            byte[] buffer = new byte[64];
            Array.Copy(bytes, buffer, 32);
            UMID fromBuffer = new UMID(buffer);

            Assert.Equal(32, bytes.Length);
            Assert.Equal(UMID.Type.Basic, fromBuffer.UMIDType);
            Assert.True(fromText == fromBuffer);
            Assert.Equal(fromText.GetHashCode(), fromBuffer.GetHashCode());
            Assert.Equal(0x0D, fromText.UMIDMaterialType);
            Assert.Equal(text, fromText.ToString().Replace("-", ""));
            Assert.Equal(new UMID(fromText.ToString()), fromText);
            Assert.Throws<FormatException>(() => new UMID("060A2B34"));
        }
    }
}

namespace Tests.P012
{
    public interface ICounter
    {
        int Next(int step);
    }

    public class ProxyTests
    {
        private class Counter : ICounter
        {
            private int m_value;

            public int Next(int step)
            {
                m_value += step;
                return m_value;
            }
        }

        [Fact]
        public void AProxyRoutesEveryInterfaceCallThroughItsHandler()
        {
            Counter target = new Counter();
            int calls = 0;
            ICounter proxy = (ICounter)ObjectProxyFactory.Create(target, (t, method, args) =>
            {
                calls++;
                return method.Invoke(t, args);
            });

            Assert.Equal(2, proxy.Next(2));
            Assert.Equal(5, proxy.Next(3));
            Assert.Equal(2, calls);
            Assert.Same(target, ((IObjectProxy)proxy).Target);
        }
    }
}

namespace Tests.P012
{
    using System.Windows.Forms;

    public class ShellTests
    {
        [Fact]
        public void TheShellGivesAnIconBitmapForAFileType()
        {
            ShellHelper shell = new ShellHelper();

            Assert.Equal(SystemInformation.SmallIconSize, shell.GetShellBitmapForExtension(".mxf").Size);
            Assert.Equal(SystemInformation.IconSize, shell.GetShellLargeBitmapForExtension(".mxf").Size);
        }

        [Fact]
        public void TheShellOpensAFileShowsItsFolderAndBrowsesForAFolder()
        {
            string dir = Path.Combine(Path.GetTempPath(), "p012shell-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            // The desktop's opener (xdg-open, which Mono's shell execute calls) noting what it is asked to open.
            string log = Path.Combine(dir, "opened.txt");
            File.WriteAllText(Path.Combine(dir, "xdg-open"), "#!/bin/sh\necho \"$@\" >> '" + log + "'\n");
            System.Diagnostics.Process.Start("chmod", "+x " + Path.Combine(dir, "xdg-open")).WaitForExit();
            Environment.SetEnvironmentVariable("PATH", dir + ":" + Environment.GetEnvironmentVariable("PATH"));
            string clip = Path.Combine(dir, "clip 01.mxf");
            File.WriteAllText(clip, "mxf");

            Assert.True(ShellHelper.ShellExecute(IntPtr.Zero, ShellHelper.ShellVerb.Open, clip, null, null));
            ShellHelper.SelectFileInExplorer(clip);
            for (int i = 0; i < 200 && (!File.Exists(log) || File.ReadAllLines(log).Length < 2); i++)
                System.Threading.Thread.Sleep(100);
            string path;
            DialogResult picked;
            using (Tests.P007.DialogDriver driver = new Tests.P007.DialogDriver().PickFolder(dir))
                picked = new ShellHelper().BrowseForFolder("Choose a folder", null, false, out path);

            string[] opened = File.ReadAllLines(log);
            Array.Sort(opened);
            Assert.Equal(new[] { dir, clip }, opened);
            Assert.Equal(DialogResult.OK, picked);
            Assert.Equal(dir, path);
            Directory.Delete(dir, true);
        }
    }
}

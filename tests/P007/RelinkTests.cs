using System;
using System.IO;
using Sony.Vegas.RelinkSonyWirelessAdapterMedia;
using Xunit;

namespace Tests.P007
{
    public class RelinkTests : IDisposable
    {
        readonly string myWork = Path.Combine(Path.GetTempPath(), "P007-" + Guid.NewGuid().ToString("N"));
        readonly string myOriginals;
        readonly RelinkSession mySession;
        readonly AppDomain myDomain;
        readonly byte[] myUmidA = RelinkSession.NewUMID();

        public RelinkTests()
        {
            myOriginals = Path.Combine(myWork, "originals");
            Directory.CreateDirectory(myOriginals);
            mySession = RelinkSession.Create(myWork, out myDomain);
        }

        public void Dispose()
        {
            AppDomain.Unload(myDomain);
            Directory.Delete(myWork, true);
        }

        static string Counted(string format, int count) { return string.Format(format, count) + "\n\n"; }

        string Work(string name) { return Path.Combine(myWork, name); }
        string Original(string name) { return Path.Combine(myOriginals, name); }

        [Fact]
        public void ProxiesAreReplacedByTheOriginalsWithTheirUMIDs()
        {
            byte[] umidB = RelinkSession.NewUMID();
            mySession.AddClip(Work("proxyA.mp4"), myUmidA);
            mySession.AddClip(Work("proxyB.mp4"), umidB);
            mySession.AddClip(Work("plain.mp4"), null);
            RelinkSession.WriteMxf(Original("A.mxf"), myUmidA);
            RelinkSession.WriteMxf(Original("B.mxf"), umidB);
            RelinkSession.WriteMxf(Original("other.mxf"), RelinkSession.NewUMID());

            string[] shown = mySession.Invoke("Tools.RelinkSonyWAMedia", "Yes", "folder:" + myOriginals, "OK");

            Assert.Equal(new[] {
                Counted(LocalizedStrings.MessageBox_ProxyMediaInProject, 2) + LocalizedStrings.MessageBox_RelinkNow,
                Counted(LocalizedStrings.MessageBox_ProxyMediaInProject, 0) + Counted(LocalizedStrings.MessageBox_ProxyMediaRelinked, 2)
                    + LocalizedStrings.MessageBox_RelinkComplete }, shown);
            Assert.Equal(new[] { Original("A.mxf"), Original("B.mxf"), Work("plain.mp4") }, mySession.TakeFiles());
            Assert.Equal(new[] { Original("A.mxf"), Original("B.mxf"), Work("plain.mp4") }, mySession.PoolFiles());
        }

        [Fact]
        public void AFolderWithoutTheOriginalsLeavesTheProjectAndSaysSo()
        {
            mySession.AddClip(Work("proxyA.mp4"), myUmidA);
            RelinkSession.WriteMxf(Original("other.mxf"), RelinkSession.NewUMID());

            string[] shown = mySession.Invoke("Tools.RelinkSonyWAMedia", "Yes", "folder:" + myOriginals, "No", "OK");

            Assert.Equal(new[] {
                Counted(LocalizedStrings.MessageBox_ProxyMediaInProject, 1) + LocalizedStrings.MessageBox_RelinkNow,
                Counted(LocalizedStrings.MessageBox_ProxyMediaInProject, 1) + Counted(LocalizedStrings.MessageBox_ProxyMediaRelinked, 0)
                    + LocalizedStrings.MessageBox_ContinueRelink,
                LocalizedStrings.MessageBox_NoProxyMediaRelinked }, shown);
            Assert.Equal(new[] { Work("proxyA.mp4") }, mySession.TakeFiles());
            Assert.Equal(new[] { Work("proxyA.mp4") }, mySession.PoolFiles());
        }
    }
}

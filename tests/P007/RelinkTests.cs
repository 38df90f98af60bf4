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

            string[] shown = mySession.Invoke("RelinkSonyWAMedia", "Yes", "folder:" + myOriginals, "OK");

            Assert.Equal(2, shown.Length);
            Assert.StartsWith(string.Format(LocalizedStrings.MessageBox_ProxyMediaInProject, 2), shown[0]);
            Assert.Contains(string.Format(LocalizedStrings.MessageBox_ProxyMediaRelinked, 2), shown[1]);
            Assert.EndsWith(LocalizedStrings.MessageBox_RelinkComplete, shown[1]);
            Assert.Equal(new[] { Original("A.mxf"), Original("B.mxf"), Work("plain.mp4") }, mySession.TakeFiles());
            Assert.Equal(new[] { Original("A.mxf"), Original("B.mxf"), Work("plain.mp4") }, mySession.PoolFiles());
        }

        [Fact]
        public void AFolderWithoutTheOriginalsLeavesTheProjectAndSaysSo()
        {
            mySession.AddClip(Work("proxyA.mp4"), myUmidA);
            RelinkSession.WriteMxf(Original("other.mxf"), RelinkSession.NewUMID());

            string[] shown = mySession.Invoke("RelinkSonyWAMedia", "Yes", "folder:" + myOriginals, "No", "OK");

            Assert.Equal(3, shown.Length);
            Assert.EndsWith(LocalizedStrings.MessageBox_ContinueRelink, shown[1]);
            Assert.Equal(LocalizedStrings.MessageBox_NoProxyMediaRelinked, shown[2]);
            Assert.Equal(new[] { Work("proxyA.mp4") }, mySession.TakeFiles());
            Assert.Equal(new[] { Work("proxyA.mp4") }, mySession.PoolFiles());
        }
    }
}

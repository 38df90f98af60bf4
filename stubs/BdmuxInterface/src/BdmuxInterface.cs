// Stand-in for the remoting contract shared by BdmuxServer (part 002) and its client: the status
// the server passes on from the muxer, the server's interface and the client's callback.
using System;

namespace BdmuxInterface
{
    [Serializable]
    public struct BdmuxStatus
    {
        public int MsgType;
        public float Perc;
        public string pFileName;
        public string pMsgStr;
        public string pMsgStr2;
        public int StatusNum;
    }

    public interface IBdmuxServer
    {
        int Start(string fileName, int events);
        int Cancel();
        int Pause();
        int Resume();
        bool GetStatusMsg(ref BdmuxStatus msg);
        void Shutdown();
    }

    public interface IBdmuxCallback
    {
        void OnStatus(BdmuxStatus status);
    }
}

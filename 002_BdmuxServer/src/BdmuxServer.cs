/*
 * Exposes a mux controller to a remoting client and relays its progress back. The constructor
 * builds the controller, wraps MarshalCallback as the delegate that Start hands to the controller,
 * and makes a proxy to a callback endpoint named after this process's own id. The command methods
 * forward to the controller and return its status code as an int, while GetStatusMsg lets the
 * client poll instead.
 */
using BdmuxInterface;
using Ctrl;

namespace BdmuxServer
{
    public class BdmuxServer : System.MarshalByRefObject,IBdmuxServer
    {
        CCtrl_Main m_Controller;
        CallBackFunc m_ServerCallback;
        IBdmuxCallback m_Callback;   //Pointer to client callback object.
        public BdmuxServer()
        {
            m_Controller = new CCtrl_Main();
            m_ServerCallback = new CallBackFunc(MarshalCallback);
            //Connect to client's callback object.
            System.Diagnostics.Process proc = System.Diagnostics.Process.GetCurrentProcess();
            string name = "bdmuxclient:" + proc.Id.ToString();
            // Activator.GetObject only builds a proxy and contacts nothing, so an unreachable
            // client shows up as an exception on the first OnStatus call.
            m_Callback = (BdmuxInterface.IBdmuxCallback)
                System.Activator.GetObject(typeof(BdmuxInterface.IBdmuxServer),
                "ipc://" + name + "/Callback");

        }
        //Marshal callback to caller
        private int MarshalCallback(StatusMsg msg)
        {
            BdmuxStatus status;
            status.MsgType = (int)msg.MsgType;
            status.Perc = msg.Perc;
            // Null strings become "", so the struct sent to the client has no null fields.
            status.pFileName = (string.IsNullOrEmpty(msg.pFileName) ? "" : msg.pFileName);
            status.pMsgStr = (string.IsNullOrEmpty(msg.pMsgStr) ? "" : msg.pMsgStr);
            status.pMsgStr2 = (string.IsNullOrEmpty(msg.pMsgStr2) ? "" : msg.pMsgStr2);
            status.StatusNum = (int)msg.StatusNum;
            try
            {
                m_Callback.OnStatus(status);
            }
            catch
            {
                // If the client can't be reached, for example because its process has exited, the
                // server's message loop stops instead of running on with no listener.
                Shutdown();
            }
            return 0;
        }
        //We need this or else the object destroys itself (timeout) upon call to OnStatus!!
        public override object InitializeLifetimeService()
        {
            // A null lease never expires, so the object stays registered however long the client
            // waits between calls.
            return null;
        }
        public int Start(string fileName, int events)
        {
            MuxCommon.MuxStatusCode returnCode = m_Controller.Start(fileName, m_ServerCallback, (MuxEvent)events);
            return (int)returnCode;
        }
        public int Cancel()
        {
            MuxCommon.MuxStatusCode returnCode = m_Controller.Cancel();
            return (int)returnCode;
        }
        public int Pause()
        {
            MuxCommon.MuxStatusCode returnCode = m_Controller.Pause();
            return (int)returnCode;
        }
        public int Resume()
        {
            MuxCommon.MuxStatusCode returnCode = m_Controller.Resume();
            return (int)returnCode;
        }
        //Gets the status message of the mux process.
        public bool GetStatusMsg(ref BdmuxInterface.BdmuxStatus msg)
        {
            StatusMsg cmsg = new StatusMsg();
            bool ret = m_Controller.GetStatus(ref cmsg);
            //Marshal data into BdmuxStatus object.
            msg.MsgType = (int)cmsg.MsgType;
            msg.Perc = cmsg.Perc;
            // Unlike MarshalCallback, these strings are copied as they are, so null can reach the
            // caller.
            msg.pFileName = cmsg.pFileName;
            msg.pMsgStr = cmsg.pMsgStr;
            msg.pMsgStr2 = cmsg.pMsgStr2;
            msg.StatusNum = (int)cmsg.StatusNum;
            return ret;
        }
        public void Shutdown()
        {
            System.Windows.Forms.Application.Exit();
        }
    }
}

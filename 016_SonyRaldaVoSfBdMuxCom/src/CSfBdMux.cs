/*
 * Wraps a mux controller (CCtrl_Main) behind a COM interface and turns its internal status
 * messages into public status events. Initialize creates the controller and the event queue and
 * stores the report mode and the caller's callback. Start translates the caller's event flags into
 * MuxEvent bits and starts the controller with CallBackProc as its callback. It then blocks until
 * the shared done flag is set. CallBackProc converts each StatusMsg and sets that flag on a final
 * or error event. It then either hands the event to the caller's callback or queues it for
 * HasMoreEvents and GetNextEvent. The flag is shared through Interlocked calls and the queue
 * through locks on its SyncRoot, and Initialize must run before Start, HasMoreEvents or
 * GetNextEvent because they dereference the objects it creates.
 */
using System;
using System.Threading;
using System.Collections;

using System.Runtime.InteropServices;

using Sony.RaldaVo.SfBdMuxCom.Ctrl;
using Sony.RaldaVo.SfBdMuxCom.MuxCommon;

namespace Sony.RaldaVo.SfBdMuxCom
{
    /// <summary>
    /// Video Edit-DTV BD-Muxer COM API
    /// </summary>
    public class CSfBdMux : ISfWBDMux
    {
        /// <summary>
        /// The done flag is kept as an int with these values because Interlocked.Exchange and
        /// Interlocked.Add have int overloads but no bool overloads.
        /// </summary>
        private const int TRUE = 1;
        private const int FALSE = 0;

        [DllImport("winmm.dll")]
        private static extern long timeGetTime();

        /// <summary>
        /// Stays null until Initialize runs, which is why Cancel, Pause and Resume test it before
        /// forwarding.
        /// </summary>
        private CCtrl_Main m_Controller;
        private Mutex m_Sync;
        /// <summary>
        /// Holds CSfBdMuxStatusMsgItem objects, filled only in pull mode. Every access locks its
        /// SyncRoot, because CallBackProc enqueues while callers dequeue.
        /// </summary>
        private Queue m_queueStatusItems;
        /// <summary>
        /// Holds TRUE or FALSE. CallBackProc sets it with Interlocked.Exchange, IsMuxingDone reads
        /// it with Interlocked.Add(…, 0), and Start and Initialize reset it to FALSE.
        /// </summary>
        private int m_fMuxingDone;

        private SfBdMuxReportMode m_eReportMode;
        /// <summary>
        /// Used only in callback mode; if it is null there, events are neither delivered nor
        /// queued.
        /// </summary>
        private ISfWBDMuxCallBack m_pifCB;

        /// <summary>
        /// Wraps one status event so the untyped Queue holds a class instance per event;
        /// CallBackProc fills the status fields in place before queueing it.
        /// </summary>
        public class CSfBdMuxStatusMsgItem
        {
            public SfBdMuxStatusEvent status;
        }

        /// <summary>
        /// Only sets defaults and creates no objects, so the queue and controller do not exist
        /// until Initialize is called.
        /// </summary>
        public CSfBdMux()
        {
            m_Controller = null;
            m_Sync = null;
            m_queueStatusItems = null;
            m_fMuxingDone = FALSE;
            m_eReportMode = SfBdMuxReportMode.SFBDMUX_REPORTMODE_PULL;
            m_pifCB = null;
        }

        /// <summary>
        /// Each call creates a new controller and a new queue, so calling it again discards any
        /// events still queued. It always returns success.
        /// </summary>
        public int Initialize(
            SfBdMuxReportMode eReportMode, 
            ISfWBDMuxCallBack pifCB
        )
        {
            m_Controller = new CCtrl_Main();
            m_Sync = new Mutex();
            m_queueStatusItems = new Queue();

            // Initialize the Variables
            m_fMuxingDone = FALSE;
            // Only PULL and CALLBACK are acted on in CallBackProc; any other value makes every
            // event be dropped.
            m_eReportMode = eReportMode;
            m_pifCB = pifCB;

            return (int)SfBdMuxStatusCode.SFBDMUX_SN_S_SUCCESS;
        }

        /// <summary>
        /// This blocks the calling thread until CallBackProc reports a done or error event, polling
        /// every 500 ms. It returns SFBDMUX_SN_E_EXCEPTION when an exception was caught and logged,
        /// including the NullReferenceException thrown when Initialize was never called.
        /// </summary>
        public int Start(
            string FileName,
            uint EventFlags
            )
        {
            try
            {
                // Cleared before starting so a TRUE left by an earlier run cannot end the wait
                // loop at once.
                m_fMuxingDone = FALSE;

                // Build the call back function and register it and start the muxing process
                CallBackFunc fpCallBack = new CallBackFunc(CallBackProc);

                // Each public flag bit maps to one MuxEvent bit, and bits outside SfBdMuxEvent are
                // ignored. Example: EventFlags 0x101 sets SFBDMUX_S_FILE_PERC_TS (0x1) and
                // SFBDMUX_S_DONE_MUX (0x100), giving Evt_status_file_perc_ts |
                // Evt_status_done_mux.
                MuxEvent Evt = 0;
                Evt |= IsEventSet(EventFlags, SfBdMuxEvent.SFBDMUX_S_FILE_DONE_TS)  ? MuxEvent.Evt_status_file_done_ts : MuxEvent.Evt_NULL;
                Evt |= IsEventSet(EventFlags, SfBdMuxEvent.SFBDMUX_S_FILE_DONE_DB)  ? MuxEvent.Evt_status_file_done_db : MuxEvent.Evt_NULL;
                Evt |= IsEventSet(EventFlags, SfBdMuxEvent.SFBDMUX_S_FILE_DONE_FS)  ? MuxEvent.Evt_status_file_done_fs : MuxEvent.Evt_NULL;
                Evt |= IsEventSet(EventFlags, SfBdMuxEvent.SFBDMUX_S_PROC_DONE_TS)  ? MuxEvent.Evt_status_proc_done_ts : MuxEvent.Evt_NULL;
                Evt |= IsEventSet(EventFlags, SfBdMuxEvent.SFBDMUX_S_PROC_DONE_DB)  ? MuxEvent.Evt_status_proc_done_db : MuxEvent.Evt_NULL;
                Evt |= IsEventSet(EventFlags, SfBdMuxEvent.SFBDMUX_S_PROC_DONE_FS)  ? MuxEvent.Evt_status_proc_done_fs : MuxEvent.Evt_NULL;
                Evt |= IsEventSet(EventFlags, SfBdMuxEvent.SFBDMUX_S_DONE_MUX)      ? MuxEvent.Evt_status_done_mux : MuxEvent.Evt_NULL;
                Evt |= IsEventSet(EventFlags, SfBdMuxEvent.SFBDMUX_E_MUX)           ? MuxEvent.Evt_error_mux : MuxEvent.Evt_NULL;
                Evt |= IsEventSet(EventFlags, SfBdMuxEvent.SFBDMUX_W_MUX)           ? MuxEvent.Evt_warning_mux : MuxEvent.Evt_NULL;
                Evt |= IsEventSet(EventFlags, SfBdMuxEvent.SFBDMUX_S_FILE_PERC_TS)  ? MuxEvent.Evt_status_file_perc_ts : MuxEvent.Evt_NULL;
                Evt |= IsEventSet(EventFlags, SfBdMuxEvent.SFBDMUX_S_FILE_PERC_FS)  ? MuxEvent.Evt_status_file_perc_fs : MuxEvent.Evt_NULL;

                m_Controller.Start( FileName, fpCallBack, Evt );

                StatusMsg Msg = new StatusMsg();
                // The done check comes after the sleep, so the loop always makes at least one
                // GetStatus call and one 500 ms wait, even if the run finished during
                // m_Controller.Start.
                do
                {
                    m_Controller.GetStatus(ref Msg);
                    Thread.Sleep(500);

                } while (!IsMuxingDone());
            }
            catch (Exception e)
            {
                // The done flag is left unchanged here, so after an exception IsMuxingDone may
                // still report false.
                Console.WriteLine("exception occurred {0}.", e.Message);
                return (int)SfBdMuxStatusCode.SFBDMUX_SN_E_EXCEPTION;
            }

            return (int)SfBdMuxStatusCode.SFBDMUX_SN_S_SUCCESS;
        }

        /// <summary>
        /// Start blocks its own thread, so Cancel must come from another thread. It returns success
        /// whatever the controller does and is a no-op before Initialize.
        /// </summary>
        public int Cancel()
        {
            if (null != m_Controller)
            {
                m_Controller.Cancel();
            }

            return (int)SfBdMuxStatusCode.SFBDMUX_SN_S_SUCCESS;
        }

        /// <summary>
        /// Like Cancel, this forwards to the controller only once Initialize has run and always
        /// reports success.
        /// </summary>
        public int Pause()
        {
            if (null != m_Controller)
            {
                m_Controller.Pause();
            }

            return (int)SfBdMuxStatusCode.SFBDMUX_SN_S_SUCCESS;
        }

        public int Resume()
        {           
            if (null != m_Controller)
            {
                m_Controller.Resume();
            }

            return (int)SfBdMuxStatusCode.SFBDMUX_SN_S_SUCCESS;
        }

        /// <summary>
        /// Adding 0 through Interlocked is an atomic, fenced read of the flag. Any value other than
        /// TRUE counts as not done.
        /// </summary>
        public bool IsMuxingDone()
        {
            int fMuxingDone = FALSE;

            // Atomic操作
            fMuxingDone = Interlocked.Add(ref m_fMuxingDone, 0);

            if (TRUE != fMuxingDone)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// The count is taken under the queue lock, but it may be stale as soon as the lock is
        /// released if CallBackProc enqueues more.
        /// </summary>
        public bool HasMoreEvents()
        {
            bool fHasMoreEvents = false;
            lock (m_queueStatusItems.SyncRoot)
            {
                fHasMoreEvents = (0 < m_queueStatusItems.Count);
            }
            return fHasMoreEvents;
        }

        /// <summary>
        /// On an empty queue, Dequeue throws InvalidOperationException, which is caught and
        /// printed. The default-constructed event is then returned, so check HasMoreEvents first.
        /// </summary>
        public SfBdMuxStatusEvent GetNextEvent()
        {
            SfBdMuxStatusEvent EventItem = new SfBdMuxStatusEvent();

            try
            {
                lock (m_queueStatusItems.SyncRoot)
                {
                    CSfBdMuxStatusMsgItem deque = (CSfBdMuxStatusMsgItem)m_queueStatusItems.Dequeue();
                    EventItem = deque.status;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }

            return EventItem;
        }

        /// <summary>
        /// Releases nothing; the controller, queue and callback stay referenced.
        /// </summary>
        public int UnInitialize()
        {
            return (int)SfBdMuxStatusCode.SFBDMUX_SN_S_SUCCESS;
        }
        /// <summary>
        /// Runs once per controller status message through the CallBackFunc delegate built in
        /// Start. It returns success even when an exception was caught.
        /// </summary>
        private int CallBackProc(StatusMsg StsMsg)
        {
            try
            {
                timeGetTime();

                CSfBdMuxStatusMsgItem MsgItem = new CSfBdMuxStatusMsgItem();

                // Unknown internal message types map to ERROR, which also marks the run as done
                // below.
                MsgItem.status.eType = GetExternalMsgTypeFromInternalMsgType(StsMsg.MsgType);
                MsgItem.status.eStatusNum = GetExternalStatusCodeFromInternalStatusCode(StsMsg.StatusNum);
                // The display string is chosen from the mapped public code, not from the internal
                // message text, which goes into strDetails instead.
                MsgItem.status.strMsgStr = GetEventStringFromEventStatusCode(MsgItem.status.eStatusNum );
                MsgItem.status.strDetails = StsMsg.pMsgStr;
                MsgItem.status.strFileName = StsMsg.pFileName;
                MsgItem.status.dPerc = StsMsg.Perc;
                MsgItem.status.fDone = false;

                // The run ends on the final DONE code or on any ERROR-type event. Example: an
                // Error-type message with eCode_E_IO ends it, while a Warning-type one does not.
                // Unmapped status codes become S_SUCCESS, so they never end it.
                if ((SfBdMuxStatusCode.SFBDMUX_SN_S_DONE == MsgItem.status.eStatusNum)
                 || (MsgItem.status.eType == SfBdMuxEventType.SFBDMUX_EVENTTYPE_ERROR))
                {
                    // The shared flag is set before the event is queued. A puller that sees
                    // IsMuxingDone true should therefore still drain the queue with
                    // HasMoreEvents/GetNextEvent to get the final event.
                    MsgItem.status.fDone = true;

                    // Atomic操作を実施する

                    Interlocked.Exchange(ref m_fMuxingDone, TRUE);
                }
                // In callback mode nothing is queued, so HasMoreEvents stays false and the
                // callback's return value is ignored.
                if (SfBdMuxReportMode.SFBDMUX_REPORTMODE_CALLBACK == m_eReportMode)
                {
                    if (null != m_pifCB)
                    {
                        m_pifCB.OnNextEvent(ref MsgItem.status);
                    }
                }
                else if (SfBdMuxReportMode.SFBDMUX_REPORTMODE_PULL == m_eReportMode)
                {
                    // Uses the same lock as HasMoreEvents and GetNextEvent so the Queue is never
                    // touched by two threads at once.
                    lock (m_queueStatusItems.SyncRoot)
                    {
                        m_queueStatusItems.Enqueue(MsgItem);
                    }
                }

            }
            catch (Exception e)
            {
                // Exceptions from the mapping, the resource lookup or the caller's callback are
                // printed and swallowed; the done flag may already have been set.
                Console.WriteLine(e.Message);
            }

            // Sleep(0) gives up the rest of this thread's time slice to other ready threads before
            // returning to the controller.
            Thread.Sleep(0);
            return (int)SfBdMuxStatusCode.SFBDMUX_SN_S_SUCCESS;
        }


        /// <summary>
        /// Maps the three internal message types one to one; any other value is treated as ERROR.
        /// </summary>
        private SfBdMuxEventType GetExternalMsgTypeFromInternalMsgType(MessageType eBdMuxMsgType)
        {
            switch (eBdMuxMsgType)
            {
                case MessageType.Error:
                    return SfBdMuxEventType.SFBDMUX_EVENTTYPE_ERROR;
                case MessageType.Status:
                    return SfBdMuxEventType.SFBDMUX_EVENTTYPE_STATUS;
                case MessageType.Warning:
                    return SfBdMuxEventType.SFBDMUX_EVENTTYPE_WARNING;
                default:
                    return SfBdMuxEventType.SFBDMUX_EVENTTYPE_ERROR;
            }
        }

        /// <summary>
        /// Each internal code maps to the public code of the same name. eCode_W_TOTAL_NUM_OF_STATUS
        /// maps to SFBDMUX_SN_TOTAL_NUM_OF_STATUS.
        /// </summary>
        private SfBdMuxStatusCode GetExternalStatusCodeFromInternalStatusCode(MuxStatusCode eBdMuxStatusCode)
        {
            switch (eBdMuxStatusCode)
            {
                case MuxStatusCode.eCode_S_SUCCESS:
                    return SfBdMuxStatusCode.SFBDMUX_SN_S_SUCCESS;
                case MuxStatusCode.eCode_S_PROC_TS:
                    return SfBdMuxStatusCode.SFBDMUX_SN_S_PROC_TS;
                case MuxStatusCode.eCode_S_PROC_DB:
                    return SfBdMuxStatusCode.SFBDMUX_SN_S_PROC_DB ;
                case MuxStatusCode.eCode_S_PROC_FS:
                    return SfBdMuxStatusCode.SFBDMUX_SN_S_PROC_FS ;
                case MuxStatusCode.eCode_S_DONE_TS:
                    return SfBdMuxStatusCode.SFBDMUX_SN_S_DONE_TS ;
                case MuxStatusCode.eCode_S_DONE_DB:
                    return SfBdMuxStatusCode.SFBDMUX_SN_S_DONE_DB ;
                case MuxStatusCode.eCode_S_DONE_FS:
                    return SfBdMuxStatusCode.SFBDMUX_SN_S_DONE_FS ;
                case MuxStatusCode.eCode_S_DONE:
                    return SfBdMuxStatusCode.SFBDMUX_SN_S_DONE ;
                case MuxStatusCode.eCode_S_EXECUTE_BUSY:
                    return SfBdMuxStatusCode.SFBDMUX_SN_S_EXECUTE_BUSY ;
                case MuxStatusCode.eCode_E_MUX_ACTIVE:
                    return SfBdMuxStatusCode.SFBDMUX_SN_E_MUX_ACTIVE ;
                case MuxStatusCode.eCode_E_NO_MUX:
                    return SfBdMuxStatusCode.SFBDMUX_SN_E_NO_MUX ;
                case MuxStatusCode.eCode_E_PAUSED:
                    return SfBdMuxStatusCode.SFBDMUX_SN_E_PAUSED ;
                case MuxStatusCode.eCode_E_NOT_PAUSED:
                    return SfBdMuxStatusCode.SFBDMUX_SN_E_NOT_PAUSED ;
                case MuxStatusCode.eCode_E_ABORTED:
                    return SfBdMuxStatusCode.SFBDMUX_SN_E_ABORTED ;
                case MuxStatusCode.eCode_E_MEM:
                    return SfBdMuxStatusCode.SFBDMUX_SN_E_MEM ;
                case MuxStatusCode.eCode_E_IO:
                    return SfBdMuxStatusCode.SFBDMUX_SN_E_IO ;
                case MuxStatusCode.eCode_E_INIT:
                    return SfBdMuxStatusCode.SFBDMUX_SN_E_INIT ;
                case MuxStatusCode.eCode_E_INV_PARAM:
                    return SfBdMuxStatusCode.SFBDMUX_SN_E_INV_PARAM ;
                case MuxStatusCode.eCode_E_INVALID_XML:
                    return SfBdMuxStatusCode.SFBDMUX_SN_E_INVALID_XML;
                case MuxStatusCode.eCode_E_XML_VALIDATION:
                    return SfBdMuxStatusCode.SFBDMUX_SN_E_XML_VALIDATION ;
                case MuxStatusCode.eCode_E_XML_INVALID_ITEMCOUNT:
                    return SfBdMuxStatusCode.SFBDMUX_SN_E_XML_INVALID_ITEMCOUNT ;
                case MuxStatusCode.eCode_E_XML_INVALID_SELECT:
                    return SfBdMuxStatusCode.SFBDMUX_SN_E_XML_INVALID_SELECT ;
                case MuxStatusCode.eCode_E_XML_SCHEMA_VERSION:
                    return SfBdMuxStatusCode.SFBDMUX_SN_E_XML_SCHEMA_VERSION ;
                case MuxStatusCode.eCode_E_EMPTY_FILENAME:
                    return SfBdMuxStatusCode.SFBDMUX_SN_E_EMPTY_FILENAME ;
                case MuxStatusCode.eCode_E_EXCEPTION:
                    return SfBdMuxStatusCode.SFBDMUX_SN_E_EXCEPTION ;
                case MuxStatusCode.eCode_E_INTERNAL:
                    return SfBdMuxStatusCode.SFBDMUX_SN_E_INTERNAL ;
                case MuxStatusCode.eCode_E_END:
                    return SfBdMuxStatusCode.SFBDMUX_SN_E_END ;
                case MuxStatusCode.eCode_E_CTRL_START:
                    return SfBdMuxStatusCode.SFBDMUX_SN_E_CTRL_START ;
                case MuxStatusCode.eCode_E_CTRL_XML_NOT_FOUND_CLIP_FILENAME:
                    return SfBdMuxStatusCode.SFBDMUX_SN_E_CTRL_XML_NOT_FOUND_CLIP_FILENAME;
                case MuxStatusCode.eCode_E_CTRL_XML_VALUE_DUPLICATE:
                    return SfBdMuxStatusCode.SFBDMUX_SN_E_CTRL_XML_VALUE_DUPLICATE ;
                case MuxStatusCode.eCode_E_CTRL_END:
                    return SfBdMuxStatusCode.SFBDMUX_SN_E_CTRL_END ;
                case MuxStatusCode.eCode_E_TS_START:
                    return SfBdMuxStatusCode.SFBDMUX_SN_E_TS_START ;
                case MuxStatusCode.eCode_E_TS_CREATE_M2TS_ERR:
                    return SfBdMuxStatusCode.SFBDMUX_SN_E_TS_CREATE_M2TS_ERR ;
                case MuxStatusCode.eCode_E_TS_INVALID_INPUT:
                    return SfBdMuxStatusCode.SFBDMUX_SN_E_TS_INVALID_INPUT ;
                case MuxStatusCode.eCode_E_TS_UNDERFLOW_ERR:
                    return SfBdMuxStatusCode.SFBDMUX_SN_E_TS_UNDERFLOW_ERR ;
                case MuxStatusCode.eCode_E_TS_UNKNOW_ERR:
                    return SfBdMuxStatusCode.SFBDMUX_SN_E_TS_UNKNOW_ERR ;
                case MuxStatusCode.eCode_E_TS_PID_INVALID:
                    return SfBdMuxStatusCode.SFBDMUX_SN_E_TS_PID_INVALID ;
                case MuxStatusCode.eCode_E_TS_START_PTS_IS_TOO_SMALL:
                    return SfBdMuxStatusCode.SFBDMUX_SN_E_TS_START_PTS_IS_TOO_SMALL ;
                case MuxStatusCode.eCode_E_TS_CREATE_EXTENT_INFO_ERR:
                    return SfBdMuxStatusCode.SFBDMUX_SN_E_TS_CREATE_EXTENT_INFO_ERR ;
                case MuxStatusCode.eCode_E_TS_UNKNOWN_SC_STATUS:
                    return SfBdMuxStatusCode.SFBDMUX_SN_E_TS_UNKNOWN_SC_STATUS ;
                case MuxStatusCode.eCode_E_TS_TOO_MANY_M2TS:
                    return SfBdMuxStatusCode.SFBDMUX_SN_E_TS_TOO_MANY_M2TS ;
                case MuxStatusCode.eCode_E_TS_FILEPATH_TOO_LONG:
                    return SfBdMuxStatusCode.SFBDMUX_SN_E_TS_FILEPATH_TOO_LONG ;
                case MuxStatusCode.eCode_E_TS_PROFILE_AND_LEVEL:
                    return SfBdMuxStatusCode.SFBDMUX_SN_E_TS_PROFILE_AND_LEVEL ;
                case MuxStatusCode.eCode_E_TS_END:
                    return SfBdMuxStatusCode.SFBDMUX_SN_E_TS_END ;
                case MuxStatusCode.eCode_E_DB_START:
                    return SfBdMuxStatusCode.SFBDMUX_SN_E_DB_START ;
                case MuxStatusCode.eCode_E_DB_COARSETABLES_EXCEEDED_MAXIMUM:
                    return SfBdMuxStatusCode.SFBDMUX_SN_E_DB_COARSETABLES_EXCEEDED_MAXIMUM ;
                case MuxStatusCode.eCode_E_DB_FINETABLES_EXCEEDED_MAXIMUM:
                    return SfBdMuxStatusCode.SFBDMUX_SN_E_DB_FINETABLES_EXCEEDED_MAXIMUM ;
                case MuxStatusCode.eCode_E_DB_NO_PTS_START:
                    return SfBdMuxStatusCode.SFBDMUX_SN_E_DB_NO_PTS_START ;
                case MuxStatusCode.eCode_E_DB_NUMSSQ:
                    return SfBdMuxStatusCode.SFBDMUX_SN_E_DB_NUMSSQ ;
                case MuxStatusCode.eCode_E_DB_INVALID_ATCDELTA:
                    return SfBdMuxStatusCode.SFBDMUX_SN_E_DB_INVALID_ATCDELTA ;
                case MuxStatusCode.eCode_E_DB_BS_STILLTIME:
                    return SfBdMuxStatusCode.SFBDMUX_SN_E_DB_BS_STILLTIME ;
                case MuxStatusCode.eCode_E_DB_END:
                    return SfBdMuxStatusCode.SFBDMUX_SN_E_DB_END ;
                case MuxStatusCode.eCode_E_FS_START:
                    return SfBdMuxStatusCode.SFBDMUX_SN_E_FS_START;
                case MuxStatusCode.eCode_E_FS_ALLOCATOR_ERROR_FAIL_ALLOCATE:
                    return SfBdMuxStatusCode.SFBDMUX_SN_E_FS_ALLOCATOR_ERROR_FAIL_ALLOCATE;
                case MuxStatusCode.eCode_E_FS_ERROR_FAIL_CREATE_IMAGE:
                    return SfBdMuxStatusCode.SFBDMUX_SN_E_FS_ERROR_FAIL_CREATE_IMAGE;
                case MuxStatusCode.eCode_E_FS_LAYER_SIZE_OVER:
                    return SfBdMuxStatusCode.SFBDMUX_SN_E_FS_LAYER_SIZE_OVER;
                case MuxStatusCode.eCode_E_FS_LAYER1_LARGER_LAYER0:
                    return SfBdMuxStatusCode.SFBDMUX_SN_E_FS_LAYER1_LARGER_LAYER0;
                case MuxStatusCode.eCode_E_FS_END:
                    return SfBdMuxStatusCode.SFBDMUX_SN_E_FS_END ;
                case MuxStatusCode.eCode_W_TS_START:
                    return SfBdMuxStatusCode.SFBDMUX_SN_W_TS_START ;
                case MuxStatusCode.eCode_W_TS_END:
                    return SfBdMuxStatusCode.SFBDMUX_SN_W_TS_END ;
                case MuxStatusCode.eCode_W_CTRL_START:
                    return SfBdMuxStatusCode.SFBDMUX_SN_W_CTRL_START ;
                case MuxStatusCode.eCode_W_CTRL_NOT_REFERRED_CLIP:
                    return SfBdMuxStatusCode.SFBDMUX_SN_W_CTRL_NOT_REFERRED_CLIP ;
                case MuxStatusCode.eCode_W_CTRL_END:
                    return SfBdMuxStatusCode.SFBDMUX_SN_W_CTRL_END ;
                case MuxStatusCode.eCode_W_DB_START:
                    return SfBdMuxStatusCode.SFBDMUX_SN_W_DB_START ;
                case MuxStatusCode.eCode_W_DB_ILLEGAL_EPMAP:
                    return SfBdMuxStatusCode.SFBDMUX_SN_W_DB_ILLEGAL_EPMAP ;
                case MuxStatusCode.eCode_W_DB_MAXIMUM_DATABASE_SIZE:
                    return SfBdMuxStatusCode.SFBDMUX_SN_W_DB_MAXIMUM_DATABASE_SIZE ;
                case MuxStatusCode.eCode_W_DB_END:
                    return SfBdMuxStatusCode.SFBDMUX_SN_W_DB_END ;
                case MuxStatusCode.eCode_W_FS_START:
                    return SfBdMuxStatusCode.SFBDMUX_SN_W_FS_START ;
                case MuxStatusCode.eCode_W_FS_VOLUME_SET_ID_SHORT:
                    return SfBdMuxStatusCode.SFBDMUX_SN_W_FS_VOLUME_SET_ID_SHORT ;
                case MuxStatusCode.eCode_W_FS_END:
                    return SfBdMuxStatusCode.SFBDMUX_SN_W_FS_END ;
                case MuxStatusCode.eCode_W_TOTAL_NUM_OF_STATUS:
                    return SfBdMuxStatusCode.SFBDMUX_SN_TOTAL_NUM_OF_STATUS ;
                // Unlisted codes fall through to the SUCCESS return below, so they count as
                // neither done nor error.
                default:
                    break;
            }

            // デフォルト
            return SfBdMuxStatusCode.SFBDMUX_SN_S_SUCCESS ;
        }

        /// <summary>
        /// The test is true when any bit of the event value is set in flags. Example: flags 0x0C
        /// with SFBDMUX_S_FILE_DONE_DB (0x08) gives 0x08, which is nonzero, so the result is true.
        /// </summary>
        private bool IsEventSet(UInt32 flags,SfBdMuxEvent eEvent)
        {
            return !(0 == (flags & (UInt32)eEvent));
        }

        /// <summary>
        /// Only S_DONE gets the all-done string and only S_PROC_FS gets the image string. Every
        /// other code, including all errors and warnings, gets the compilation string.
        /// </summary>
        private string GetEventStringFromEventStatusCode( SfBdMuxStatusCode eStatusNum )
        {
            switch (eStatusNum)
            {
                case SfBdMuxStatusCode.SFBDMUX_SN_S_PROC_TS:
                    return SfBdMuxCom.Properties.Resources.IDS_BDMUX_MSGSTATUS_PREPARE_COMPILATION;
                case SfBdMuxStatusCode.SFBDMUX_SN_S_PROC_DB:
                    return SfBdMuxCom .Properties.Resources.IDS_BDMUX_MSGSTATUS_PREPARE_COMPILATION;
                case SfBdMuxStatusCode.SFBDMUX_SN_S_PROC_FS:
                    return SfBdMuxCom .Properties.Resources.IDS_BDMUX_MSGSTATUS_PREPARE_IMAGE;
                case SfBdMuxStatusCode.SFBDMUX_SN_S_DONE_TS:
                    return SfBdMuxCom .Properties.Resources.IDS_BDMUX_MSGSTATUS_PREPARE_COMPILATION;
                case SfBdMuxStatusCode.SFBDMUX_SN_S_DONE_DB:
                    return SfBdMuxCom .Properties.Resources.IDS_BDMUX_MSGSTATUS_PREPARE_COMPILATION;
                case SfBdMuxStatusCode.SFBDMUX_SN_S_DONE_FS:
                    return SfBdMuxCom .Properties.Resources.IDS_BDMUX_MSGSTATUS_PREPARE_COMPILATION;
                case SfBdMuxStatusCode.SFBDMUX_SN_S_DONE:
                    return SfBdMuxCom .Properties.Resources.IDS_BDMUX_MSGSTATUS_ALL_DONE;
                default:
                    return SfBdMuxCom .Properties.Resources.IDS_BDMUX_MSGSTATUS_PREPARE_COMPILATION;            
            }
        }
    }

    /// <summary>
    /// Called by CallBackProc once per event when the report mode is CALLBACK.
    /// </summary>
    [ComVisible(true), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("344300CD-B4EB-4e83-A1C5-9CB7EEA4AB0F")]
    public interface ISfWBDMuxCallBack
    {
        int OnNextEvent([In] ref SfBdMuxStatusEvent Event);
    }

    /// <summary>
    /// Video Edit-DTV BD-Muxer COM API
    /// </summary>
    [Guid("363D41D7-1974-49a9-BACD-3FEE06B85DC8"), ComVisible(true)]
    public enum SfBdMuxEvent
    {
        /// <summary>
        /// Each member is a distinct single bit, so callers OR them together into Start's
        /// EventFlags.
        /// </summary>
        SFBDMUX_S_FILE_PERC_TS  = 0x00000001,
        SFBDMUX_S_FILE_PERC_FS  = 0x00000002,

        SFBDMUX_S_FILE_DONE_TS  = 0x00000004,
        SFBDMUX_S_FILE_DONE_DB  = 0x00000008,
        SFBDMUX_S_FILE_DONE_FS  = 0x00000010,

        SFBDMUX_S_PROC_DONE_TS  = 0x00000020,
        SFBDMUX_S_PROC_DONE_DB  = 0x00000040,
        SFBDMUX_S_PROC_DONE_FS  = 0x00000080,

        SFBDMUX_S_DONE_MUX      = 0x00000100,
        SFBDMUX_E_MUX           = 0x00000200,
        SFBDMUX_W_MUX           = 0x00000400,
    }

    /// <summary>
    /// Video Edit-DTV BD-Muxer COM API
    /// </summary>
    [Guid("AF9712BF-3203-4002-A897-16F5C53C5B30"), ComVisible(true)]
    public enum SfBdMuxReportMode
    {
        /// <summary>
        /// PULL is 0, and the constructor also uses it as the default before Initialize sets the
        /// mode.
        /// </summary>
        SFBDMUX_REPORTMODE_PULL	= 0x00000000,
        SFBDMUX_REPORTMODE_CALLBACK= 0x00000001,
    }

    /// <summary>
    /// Video Edit-DTV BD-Muxer COM API
    /// </summary>
    [ComVisible(true), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("6F65B1E4-12B7-498e-AF98-E1A6E2D3956F")]
    public interface ISfWBDMux
    {
        /// <summary>
        /// Every int result is an SfBdMuxStatusCode value. Initialize must come first, and in pull
        /// mode events are read with HasMoreEvents and GetNextEvent.
        /// </summary>
        int Initialize(
            SfBdMuxReportMode    eReportMode,
            ISfWBDMuxCallBack pifCB
        );

        int Start(
            string FileName,
            UInt32	EventFlags
        );

        int Cancel();

        int Pause();

        int Resume();

        bool IsMuxingDone();

        bool HasMoreEvents();

        SfBdMuxStatusEvent GetNextEvent();

        int UnInitialize();
    }
}

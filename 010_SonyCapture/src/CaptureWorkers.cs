/*
 * Worker objects that move a capture controller between its loaded and unloaded states, run
 * through a progress manager or synchronously through SyncChangeState. StatusBegin and StatusEnd
 * notify the Capture app before and after the change, and DoWork runs ChangeState. The target
 * device and subdevice are read from the app at construction, so later selection changes do not
 * affect a worker that already exists. Subclasses override ChangeState to reload the device or to
 * select a new one.
 */
using System;
using Sony.RaldaVo;
using Sony.RaldaVo.ExternalVideoDevice;

namespace Sony.Capture {
    public class DeviceStateChanger : IProgressManagerWorker {
        protected Capture myApp;
        protected CaptureController myController;
        protected DeviceInfo myTargetDevice;
        protected SubDeviceInfo myTargetSubDevice;
        protected IProgressManagerCallback myProgressCallback;
        protected DeviceState myTargetState;

        // Device Controller init info
        protected bool myRefreshControllerSettings = false;
        /// <summary>
        /// Copied by LoadControllerSettings and pushed to the controller only on the next load.
        /// </summary>
        protected double myMaxBufferQueueMemoryLoad;
        protected bool myEnableSceneDetection = false;
        protected bool mySimulateDeviceAspectRatio;

        public DeviceStateChanger( Capture app, DeviceState state ) {
            myApp = app;
            myController = myApp.Controller;
            myTargetDevice = myApp.SelectedDevice;
            myTargetSubDevice = myApp.SelectedSubDevice;
            myTargetState = state;
        }

        public void GetProgmanWorkerFlags( out ProgmanWorkerFlags flags ) {
            flags = ProgmanWorkerFlags.AllowStatusDlog | ProgmanWorkerFlags.AllowProgmanThread;
        }

        public void SetCallback( IProgressManagerCallback callback ) {
            myProgressCallback = callback;
        }


        public void GetProgressText( out string text ) {
            text = string.Empty;
        }
        public int GetStatusDlog( IntPtr hwndOwner, out IntPtr hwndStatusDlog ) {
            hwndStatusDlog = IntPtr.Zero;
            return 1;
        }
        public void StatusBegin() {
            myApp.OnDeviceStateChanging( myTargetState );
        }
        public int DoWork() {
            // Exceptions from ChangeState are swallowed, and 0 is returned either way.
            try {
                ChangeState();
            }
            catch (Exception) {
            }
            return 0;
        }
        public int DoGuiCompletion( bool wasCanceled ) {
            return 0;
        }
        public void StatusUpdate() {
        }
        public void StatusEnd( bool wasCanceled ) {
            myApp.OnDeviceStateChanged( myTargetState );
        }
        public int ShouldKillStatusDlog() {
            return 0;
        }

        //-----------------------------------------------------------------------
        protected virtual void ChangeState() {
            EnterDeviceState( myTargetState );        
        }

        /// <summary>
        /// Runs the worker callbacks in order on the calling thread, passing false for cancelled.
        /// </summary>
        public void SyncChangeState() {
            StatusBegin();
            DoWork();
            DoGuiCompletion(false);
            StatusEnd(false);
        }

        protected void EnterDeviceState(DeviceState state) {
            // Does nothing without a controller, or when the controller is disabled or cannot be
            // modified. Load happens only when the controller is not already loaded and a target
            // device exists, and pending settings are pushed just before it.
            if (null == myController)
            {
                return; // Nothing to do
            }
            if (myController.IsDisabled)
            {
                return; // Nothing we can do
            }
            if (!myController.CanModify)
            {
                return; // Nothing to do
            }
            if (DeviceState.Unloaded == state) {
                myController.Unload();
                return;
            }

            if (DeviceState.Loaded == state && !myController.IsLoaded && myTargetDevice != null) {
                // Load it
                RefreshControllerSettings();
                myController.Load();
            }
        }

        public void LoadControllerSettings(CaptureSettings settings) {
            myRefreshControllerSettings = true;
            mySimulateDeviceAspectRatio = settings.SimulateDeviceAspectRatio;
            myMaxBufferQueueMemoryLoad = settings.MaxBufferQueueMemoryLoad;
            myEnableSceneDetection = settings.EnableSceneDetection;
        }

        /**
            Refresh settings loaded into the controller
         */
        protected void RefreshControllerSettings() {
            if (myRefreshControllerSettings) {
                // The flag is cleared before the push, so a failed push is not retried on the next
                // load.
                myRefreshControllerSettings = false;
                try
                {
                    myController.SimulateDeviceAspectRatio = mySimulateDeviceAspectRatio;

                    Message msg = new Message(1179666527u);
                    msg.AddDouble("MaxBufferQueueMemoryLoad", myMaxBufferQueueMemoryLoad);
                    msg.AddBool("EnableSceneDetection", myEnableSceneDetection);
                    myController.CaptureHandlerPrefs = msg;
                }
                catch (Exception)
                { }
            }
        }
    }

    public class DeviceReloader : DeviceStateChanger {
        public DeviceReloader( Capture app ) : base( app, DeviceState.Loaded ) {
        }

        protected override void ChangeState() {
            EnterDeviceState( DeviceState.Unloaded );
            EnterDeviceState( DeviceState.Loaded );
        }
    }


    public class DeviceSelecter : DeviceStateChanger {
        public DeviceSelecter( Capture app ) : base( app, DeviceState.Loaded ) {
        }

        protected override void ChangeState() {
            EnterDeviceState( DeviceState.Unloaded );
            // For a super device, the chosen subdevice is attached before selection.
            if (myTargetDevice != null && myTargetSubDevice != null && myTargetDevice.IsSuperDevice) {
                myTargetDevice.SubDevice = myTargetSubDevice;
            }
            // SelectDevice runs even when the target device is null; loading follows only when
            // there is a device.
            myController.SelectDevice(myTargetDevice);
            if (myTargetDevice != null) {
                EnterDeviceState( DeviceState.Loaded );
            }
        }
    }
}

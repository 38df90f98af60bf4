using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Collections.Specialized;
using System.Collections.Generic;

namespace Sony.RaldaVo.Tools
{
    public class DeviceChangeMonitor : NativeWindow, IDisposable
    {
        IntPtr m_hWnd = IntPtr.Zero;

        // The WM_DEVICECHANGE message can notify a window of changes to the hardware configuration of a device or the computer.
        private const Int32 WM_DEVICECHANGE = 0x0219;

        // Device changed
        public event WmDeviceChangeDelegate OnDeviceChanged;

        // Device arrived
        public event ArrivalDelegate OnArrival;

        // Device removed
        public event RemoveCompleteDelegate OnRemoveComplete;

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern bool IsWindow(IntPtr hWnd);

        /// <summary>
        /// Throws ArgumentException unless the handle is a live window. Nothing is hooked until
        /// Enabled is set to true.
        /// </summary>
        public DeviceChangeMonitor(IntPtr hWnd)
        {
            if (false == IsWindow(hWnd))
            {
                throw new ArgumentException("Invalid hWnd " + hWnd);
            }
            m_hWnd = hWnd;
        }

        protected override void WndProc(ref Message message)
        {
            // Runs first, so the window's own handling of every message happens before any
            // listener is called.
            base.WndProc(ref message);

            // Controls whether to process messages or not
            if (m_enabled)
            {
                if (message.Msg == WM_DEVICECHANGE)
                {
                    // The event code travels in WParam. Codes not in DeviceEvent still reach
                    // OnDeviceChanged as raw values.
                    DeviceEvent deviceEvent = (DeviceEvent)message.WParam.ToInt32();
                    // Raised for every device event code, ahead of the more specific arrival and
                    // removal events.
                    if (OnDeviceChanged != null)
                    {
                        OnDeviceChanged(deviceEvent);
                    }

                    switch (deviceEvent)
                    {
                        case DeviceEvent.Arrival:
                            if (OnArrival != null)
                            {
                                // Only the common header is read first, so the device type is
                                // checked before the larger volume layout is read from the same
                                // pointer.
                                BroadcastHeader header = (BroadcastHeader)message.GetLParam(typeof(BroadcastHeader));
                                if (header.DeviceType == DeviceTypes.Volume)
                                {
                                    // Read only for volume broadcasts, whose data extends past the
                                    // header with the drive mask and flags.
                                    BroadcastVolume volume = (BroadcastVolume)message.GetLParam(typeof(BroadcastVolume));
                                    char[] drives = GetDriveLetters(volume.DriveMask);
                                    // Notify all subscribers
                                    OnArrival(drives, volume.VolumeType);
                                }
                            }
                            break;
                        case DeviceEvent.RemoveComplete:
                            if (OnRemoveComplete != null)
                            {
                                BroadcastHeader header = (BroadcastHeader)message.GetLParam(typeof(BroadcastHeader));
                                if (header.DeviceType == DeviceTypes.Volume)
                                {
                                    BroadcastVolume volume = (BroadcastVolume)message.GetLParam(typeof(BroadcastVolume));
                                    char[] drives = GetDriveLetters(volume.DriveMask);
                                    // Notify all subscribers
                                    OnRemoveComplete(drives, volume.VolumeType);
                                }
                            }
                            break;
                    }
                }
            }
        }

        bool m_enabled = false;

        // Enable or disable message processing
        public bool Enabled
        {
            get { return m_enabled; }
            // Setting the current value again does nothing. The window is subclassed only while
            // this is true.
            set
            {
                if (value && false == m_enabled)
                {
                    // From here on, the window's messages pass through WndProc.
                    AssignHandle(m_hWnd);
                    m_enabled = true;
                }
                if (m_enabled && false == value)
                {
                    // Gives the window back its previous window procedure, and messages stop
                    // reaching WndProc.
                    ReleaseHandle();
                    m_enabled = false;
                }
            }
        }

        #region OS structures

        [StructLayout(LayoutKind.Sequential)]
        struct BroadcastHeader
        {
            public UInt32 Size;
            public DeviceTypes DeviceType;
            public UInt32 Reserved;
        }
        /// <summary>
        /// Same leading fields as BroadcastHeader, followed by the unit mask and the 16-bit flags.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        struct BroadcastVolume
        {
            public UInt32 Size;
            public DeviceTypes DeviceType;
            public UInt32 Reserved;
            public BitVector32 DriveMask;
            /// <summary>
            /// A 16-bit flag field, so the value can be Media, Net or a combination of them.
            /// </summary>
            public VolumeTypes VolumeType;
        }
        #endregion OS structures

        #region OS constants
        #region WM_DEVICECHANGE message
        public enum DeviceEvent:uint
        {
            /// <summary>
            /// A device or piece of media has been inserted or removed.
            /// </summary>
            NodesChanged = 0x0007,
            /// <summary>
            /// Permission is requested to change the current configuration (dock or undock). 
            /// </summary>
            QueryChangeConfig = 0x0017,
            /// <summary>
            /// The current configuration has changed, due to a dock or undock.
            /// </summary>
            ConfigChanged = 0x0018,
            /// <summary>
            /// The request to change the current configuration (dock or undock) has been canceled.
            /// </summary>
            ConfigChangeCancelled = 0x0019,
            /// <summary>
            /// A device or piece of media has been inserted and is now available.
            /// </summary>
            Arrival = 0x8000,
            /// <summary>
            /// Permission is requested to remove a device or piece of media. Any application can deny this request and cancel the removal.
            /// </summary>
            QueryRemove = 0x8001,
            /// <summary>
            /// The request to remove a device or piece of media has been canceled.
            /// </summary>
            QueryRemoveFailed = 0x8002,
            /// <summary>
            /// A device or piece of media is about to be removed. Cannot be denied.
            /// </summary>
            RemovePending = 0x8003,
            /// <summary>
            /// A device or piece of media has been removed.
            /// </summary>
            RemoveComplete = 0x8004,
            /// <summary>
            /// A device-specific event has occurred.
            /// </summary>
            Specific = 0x8005,
            /// <summary>
            /// A custom event has occurred.
            /// </summary>
            Custom = 0x8006,
            /// <summary>
            /// User-defined event
            /// </summary>
            UserDefined = 0xFFFF
        }
        #endregion

        #region Broadcast types
        public enum DeviceTypes: uint
        {
            /// <summary>
            /// OEM- or IHV-defined device type.
            /// </summary>
            OEM = 0x00000000,
            /// <summary>
            /// Devnode number.
            /// </summary>
            DeviceNode = 0x00000001,
            /// <summary>
            /// Logical volume.
            /// </summary>
            Volume = 0x00000002,
            /// <summary>
            /// Serial, parallel.
            /// </summary>
            Port = 0x00000003,
            /// <summary>
            /// Network resource.
            /// </summary>
            Net = 0x00000004,
            /// <summary>
            /// Device interface class.
            /// </summary>
            DeviceInterface = 0x00000005,
            /// <summary>
            /// File system handle.
            /// </summary>
            Handle = 0x00000006
        }
        #endregion

        #region Volume events
        public enum VolumeTypes: ushort
        {
            Media = 0x0001,
            Net = 0x0002
        }
        #endregion
        #endregion OS constants

        /// <summary>
        /// Bit 0 of the mask is drive A, bit 1 is B, and so on. A mask of 0x14 has bits 2 and 4 set
        /// and gives { 'C', 'E' }. A zero mask gives an empty array, and letters come out in
        /// ascending order.
        /// </summary>
        private char[] GetDriveLetters(BitVector32 bitVector32)
        {
            List<char> lResult = new List<char>();

            int bit = BitVector32.CreateMask();
            // Only the 26 letter bits are walked, so CreateMask never reaches the top bit, where
            // it would throw.
            for (int i = 0; i < 26; i++)
            {
                if (bitVector32[bit]) // the mask bit is set so the drive letter A + i is valid
                {
                    lResult.Add((char)((int)'A' + i));
                }
                // CreateMask(bit) returns the next higher bit, so 1 becomes 2, then 4, and so on.
                bit = BitVector32.CreateMask(bit); // walk the bits
            }
            return lResult.ToArray();
        }

        #region Dispose pattern

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        bool m_disposed;

        protected virtual void Dispose(bool aDisposing)
        {
            // The handle is non-zero only while this object is attached to the window, so
            // ReleaseHandle is called only when there is something to release.
            if (false == m_disposed && Handle != IntPtr.Zero)
            {
                ReleaseHandle();
            }
            // Set on every call, so later calls to Dispose do nothing.
            m_disposed = true;
        }

        ~DeviceChangeMonitor()
        {
            Dispose(false);
        }

        #endregion
    }
}

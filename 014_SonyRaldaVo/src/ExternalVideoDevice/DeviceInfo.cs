/*
 * Wraps a video device's COM info object, copying its description, runtime ID and class IDs at
 * construction and forwarding capability queries live to the device. For super devices it also
 * manages sub-devices: each query fetches a fresh list of sub-device COM objects, copies what it
 * needs into SubDeviceInfo values, and releases the list before returning. Setting SubDevice
 * selects one by ID through the same list. Two DeviceInfo objects are equal when their device
 * class IDs match.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;

namespace Sony.RaldaVo.ExternalVideoDevice
{
    public class DeviceInfo
    {
        public DeviceInfo(IVideoDeviceInfo device)
        {
            this.device = device;

            RuntimeID = this.device.RuntimeID();
            this.device.GetDeviceDescription(out Description);
            this.device.GetModuleClassID(out ModuleID);
            this.device.GetDeviceClassID(out DeviceID);
        }

        public override bool Equals(Object obj)
        {
            DeviceInfo other = obj as DeviceInfo;
            if (other == null)
            {
                return false;
            }
            // Only DeviceID counts; description and runtime ID are ignored, and GetHashCode uses
            // the same field.
            return (this.DeviceID == other.DeviceID);
        }

        public override int GetHashCode()
        {
            return DeviceID.GetHashCode();
        }

        public bool IsHotSwappable
        {
            get
            {
                return device.IsHotSwappable();
            }
        }

        public bool SupportsCapture
        {
            get
            {
                return device.SupportsCapture();
            }
        }

        public bool SupportsPreview
        {
            get
            {
                return device.SupportsPreview();
            }
        }

        public bool SupportsPrint
        {
            get
            {
                return device.SupportsPrint();
            }
        }

        public bool IsAvailable
        {
            get
            {
                return device.IsAvailable();
            }
        }

        public bool IsBroken
        {
            get
            {
                return device.IsBroken();
            }
        }

        public IDeckControl DeckControl
        {
            get
            {
                IDeckControl n = null;
                device.GetDeckControl(out n);
                return n;
            }
        }

        public bool IsSuperDevice
        {
            get
            {
                return device.IsSuperDevice();
            }
        }

        public ulong SubDeviceID
        {
            get
            {
                // Plain devices report 0 without asking the device for an ID.
                if (!device.IsSuperDevice())
                {
                    return 0;
                }
                return device.SubDeviceID();
            }
        }

        /// <summary>
        /// Returns null for a device that is not a super device. A non-null list must be passed to
        /// ReleaseIVideoSubDevices once the caller is done with it.
        /// </summary>
        protected ObjectList GetIVideoSubDevices()
        {
            if (!device.IsSuperDevice())
            {
                return null;
            }

            ObjectList subdevices = new ObjectList();
            device.GetSubDevices(subdevices);
            return subdevices;
        }

        /// <summary>
        /// Releases the COM wrapper of each entry and leaves entries that are not COM objects
        /// alone; the sub-device objects must not be used afterwards.
        /// </summary>
        protected void ReleaseIVideoSubDevices(ObjectList subdevices)
        {
            foreach (Object o in subdevices)
            {
                if (Marshal.IsComObject(o))
                    Marshal.ReleaseComObject(o);
            }
        }

        public SubDeviceInfo SubDevice
        {
            get
            {
                SubDeviceInfo info = null;
                if (device.IsSuperDevice())
                {
                    IVideoSubDevice subDevice;
                    device.GetSubDevice(out subDevice);
                    if (subDevice != null)
                    {
                        // The sub-device is released right after SubDeviceInfo has copied its ID,
                        // signal type and description, so the returned info does not hold on to
                        // it.
                        info = new SubDeviceInfo(DeviceID, subDevice);
                        if (Marshal.IsComObject(subDevice))
                            Marshal.ReleaseComObject(subDevice);
                    }
                }
                return info;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException();
                }

                // list of IVideoSubDevice's to search through
                ObjectList subdevices = GetIVideoSubDevices();
                // A device that is not a super device gives no list, so setting a sub-device on it
                // throws.
                if (null == subdevices)
                {
                    throw new ApplicationException("Failed to get list of sub-devices.");
                }

                bool found = false;
                foreach (IVideoSubDevice subdevice in subdevices)
                {
                    // The first sub-device whose ID equals the requested SubDeviceID is selected,
                    // and the rest of the list is not examined.
                    if (subdevice.GetID() == value.SubDeviceID)
                    {
                        device.SetSubDevice(subdevice);
                        found = true;
                        break;
                    }
                }

                // The list is released before the not-found check, so the exception path also
                // frees the COM objects.
                ReleaseIVideoSubDevices(subdevices);

                if (!found)
                {
                    throw new ApplicationException("Sub-device not found.");
                }
            }
        }

        /// <summary>
        /// Returns an ArrayList of SubDeviceInfo in the order the device lists them, or null for a
        /// device that is not a super device.
        /// </summary>
        public ArrayList SubDevices
        {
            get
            {
                // list of IVideoSubDevice's to extract descriptions from
                ObjectList subdevices = GetIVideoSubDevices();
                if (null == subdevices)
                {
                    return null;
                }

                ArrayList descList = new ArrayList();
                foreach (IVideoSubDevice subdevice in subdevices)
                {
                    SubDeviceInfo info = new SubDeviceInfo(DeviceID, subdevice);
                    descList.Add(info);
                }
                ReleaseIVideoSubDevices(subdevices);

                return descList;
            }
        }

        /// <summary>
        /// Returns the first sub-device with the given ID, or null when there is none or the device
        /// is not a super device.
        /// </summary>
        public SubDeviceInfo FindSubDevice(ulong subDeviceID)
        {
            // list of IVideoSubDevice's to extract descriptions from
            ObjectList subdevices = GetIVideoSubDevices();
            if (null == subdevices)
            {
                return null;
            }

            SubDeviceInfo info = null;
            foreach (IVideoSubDevice subdevice in subdevices)
            {
                if (subdevice.GetID() == subDeviceID)
                {
                    info = new SubDeviceInfo(DeviceID, subdevice);
                    break;
                }
            }
            ReleaseIVideoSubDevices(subdevices);
            return info;
        }

        public override string ToString()
        {
            return Description;
        }

        /// <summary>
        /// The live COM object that every capability property and sub-device query calls.
        /// </summary>
        public IVideoDeviceInfo device;
        public readonly string Description;
        public readonly uint RuntimeID;
        public readonly System.Guid ModuleID;
        public readonly System.Guid DeviceID;
    }
}

/*
 * Holds a copy of one sub-device's ID, description and default signal type, taken at construction
 * so the COM object can be released afterwards. Equality and hashing use the device ID plus the
 * sub-device ID.
 */
using System;

namespace Sony.RaldaVo.ExternalVideoDevice
{
    public class SubDeviceInfo
    {
        public SubDeviceInfo(Guid deviceID, IVideoSubDevice subDevice)
        {
            DeviceID = deviceID;
            SubDeviceID = subDevice.GetID();
            DefaultSignalType = subDevice.GetDefaultSignalType();
            subDevice.GetDescription(out Description);
        }

        public override bool Equals(Object obj)
        {
            SubDeviceInfo info = obj as SubDeviceInfo;
            if (info == null)
            {
                return false;
            }
            return (info.DeviceID == this.DeviceID && info.SubDeviceID == this.SubDeviceID);
        }

        public override int GetHashCode()
        {
            if (myHashString == null)
            {
                // The hash is built once from the "DeviceID.SubDeviceID" string and cached. Both
                // fields are readonly, so the hash stays consistent with Equals for the object's
                // lifetime.
                myHashString = String.Format("{0}.{1}", DeviceID, SubDeviceID);
                this.myHashCode = myHashString.GetHashCode();
            }
            return this.myHashCode;
        }

        public override string ToString()
        {
            return Description;
        }


        public readonly System.Guid DeviceID;
        public readonly ulong SubDeviceID;
        public readonly string Description;
        public readonly SignalType DefaultSignalType;

        protected string myHashString;
        protected int myHashCode;
    }
}

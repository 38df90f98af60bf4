using System;

namespace Sony.Monitor3D
{
    /// <summary>
    /// Failure codes (HRESULTs) the device returns to the device manager.
    /// </summary>
    public enum DeviceError
    {
        ModeNotSupported = unchecked((int)0x80040201),
    }
}

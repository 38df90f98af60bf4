/*
 * Message codes for settings changes. PrefChanged is a fixed 32-bit constant compared as an int.
 */
namespace Sony.RaldaVo
{
    public enum SettingsMessageType : int
    {
        PrefChanged = 0x4350535F,
    }
}

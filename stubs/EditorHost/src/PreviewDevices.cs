// Stands in for the native editor's device manager on its preview side: it creates each device
// module registered with it (part 008's 3D monitor) with the device callback its own devices get,
// lists the module devices that preview, keeps the one chosen in the preview device preference
// (part 010's device selector over that list) and loads it while the project plays.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Sony.Capture.Controls;
using Sony.RaldaVo;
using Sony.RaldaVo.ExternalVideoDevice;

namespace EditorHost
{
    /// <summary>A device module's device as the device manager lists it.</summary>
    public class ModuleDevice : IVideoDeviceInfo
    {
        static int theNextRuntimeID = 1000;

        public readonly IVideoDevice Device;
        readonly Guid myModuleID;
        readonly uint myRuntimeID;
        readonly DeviceCapabilities myCaps;

        /// <summary>The module's CreateDevice makes the device, as the device manager asked it to.</summary>
        public ModuleDevice(object module, IVideoDeviceCallback callback)
        {
            myModuleID = module.GetType().GUID;
            Device = (IVideoDevice)module.GetType().GetMethod("CreateDevice").Invoke(module, new object[] { callback });
            Device.GetCapabilities(out myCaps);
            myRuntimeID = (uint)System.Threading.Interlocked.Increment(ref theNextRuntimeID);
        }

        IVideoDeviceProperties Properties { get { return Device as IVideoDeviceProperties; } }

        public uint RuntimeID() { return myRuntimeID; }
        public void GetDeviceDescription(out string description) { Device.GetDescription(out description); }
        public void GetModuleClassID(out Guid moduleID) { moduleID = myModuleID; }
        public void GetDeviceClassID(out Guid deviceID) { Device.GetClassID(out deviceID); }
        public bool IsHotSwappable() { return false; }
        public bool SupportsCapture() { return 0 != (myCaps & DeviceCapabilities.VideoCapture); }
        public bool SupportsPreview() { return 0 != (myCaps & DeviceCapabilities.VideoPreview); }
        public bool SupportsPrint() { return 0 != (myCaps & DeviceCapabilities.VideoPrint); }
        public bool IsAvailable() { return 0 == Device.IsAvailable(); }
        public bool IsBroken() { return false; }
        public void GetDeckControl(out IDeckControl deckControl) { Device.GetDeckControl(out deckControl); }
        public bool IsSuperDevice() { return false; }
        public ulong SubDeviceID() { return 0; }
        public void GetSubDevices(IObjectList subDevices) { }
        public void GetSubDevice(out IVideoSubDevice subDevice) { subDevice = null; }
        public void SetSubDevice(IVideoSubDevice subDevice) { }
        public void GetPropPages(DeviceMode mode, IObjectList pages) { if (null != Properties) Properties.GetPropertyPages(mode, pages); }
        public void GetProps(DeviceModeFlags modeFlags, out ISettings settings) { Properties.GetProperties(modeFlags, out settings); }
        public void SetProps(DeviceModeFlags modeFlags, ISettings settings) { Properties.SetProperties(modeFlags, settings); }
    }

    /// <summary>The editor's preview devices: the device category behind the preview device preference.</summary>
    public class PreviewDevices : IVideoDeviceCategory
    {
        /// <summary>The device modules registered with the device manager (class, assembly).</summary>
        public static readonly string[] Modules = { "Sony.Monitor3D.DeviceModule, Sony.Monitor3D" };

        readonly List<ModuleDevice> myDevices = new List<ModuleDevice>();
        ModuleDevice mySelected;
        int myLockCount, myModifyLockCount;
        bool myDisabled;
        VideoDeviceCategory myPreferenceCategory;

        public PreviewDevices(Editor editor)
        {
            foreach (string module in Modules) {
                try {
                    ModuleDevice device = new ModuleDevice(Activator.CreateInstance(Type.GetType(module, true)), editor.DeviceHost);
                    if (device.SupportsPreview())
                        myDevices.Add(device);
                } catch (Exception e) {
                    editor.Write("device module {0}: {1}", module, e.GetBaseException().Message);
                }
            }
        }

        public ModuleDevice Selected { get { return mySelected; } }

        public void BeginNotifications(IVideoDeviceNotify notify) { }
        public void EndNotifications(IVideoDeviceNotify notify) { }
        public void EnumDevices(out IEnumVideoDeviceInfo enumDevices) { enumDevices = new SimulatedDeck.SimulatedDeviceEnumerator(myDevices); }

        public void FindDeviceByClassID(ref Guid deviceID, out IVideoDeviceInfo device)
        {
            Guid id = deviceID;
            device = myDevices.Find(delegate(ModuleDevice d) { Guid c; d.GetDeviceClassID(out c); return c == id; });
        }

        public void FindDeviceByRuntimeID(uint runtimeID, out IVideoDeviceInfo device) { device = myDevices.Find(delegate(ModuleDevice d) { return d.RuntimeID() == runtimeID; }); }
        public bool HasSelectedDevice() { return null != mySelected; }
        public void GetSelectedDevice(out IVideoDeviceInfo device) { device = mySelected; }

        /// <summary>Choosing another device unloads the current one.</summary>
        public void SelectDevice(IVideoDeviceInfo device)
        {
            if (device == mySelected)
                return;
            Unload();
            mySelected = device as ModuleDevice;
        }

        public bool IsLoaded()
        {
            DeviceMode mode = (DeviceMode)(-1);
            if (null != mySelected)
                mySelected.Device.IsLoaded(out mode);
            return DeviceMode.Preview == mode;
        }

        public void Unload() { if (null != mySelected) mySelected.Device.Unload(); }
        public void Lock() { myLockCount++; }
        public void Unlock() { if (0 < myLockCount) myLockCount--; }
        public void LockModify() { myModifyLockCount++; }
        public void UnlockModify() { if (0 < myModifyLockCount) myModifyLockCount--; }
        public bool CanModify() { return !myDisabled; }
        public void Disable() { myDisabled = true; }
        public void Enable() { myDisabled = false; }
        public bool IsDisabled() { return myDisabled; }

        /// <summary>The managed category over this one that the device selector reads (it needs the controller's callback).</summary>
        class PreferenceCategory : VideoDeviceCategory
        {
            public PreferenceCategory(IVideoDeviceController controller, IVideoDeviceCategory category) : base(controller) { InitDeviceCategory(category); }
        }

        /// <summary>
        /// The preview device preference: the device list and the chosen device's preview page;
        /// OK chooses the device and applies its page.
        /// </summary>
        public void ShowPreferences(IWin32Window owner, IVideoDeviceController controller)
        {
            if (null == myPreferenceCategory)
                myPreferenceCategory = new PreferenceCategory(controller, this);
            using (Form form = new Form()) {
                form.Text = "Preferences - Preview Device";
                form.ClientSize = new Size(440, 380);
                form.FormBorderStyle = FormBorderStyle.FixedDialog;
                form.StartPosition = FormStartPosition.CenterParent;
                VideoDeviceSelector selector = new VideoDeviceSelector(DeviceMode.Preview, myPreferenceCategory);
                selector.SetBounds(0, 0, 440, 340);
                selector.SelectedDevice = myPreferenceCategory.SelectedDevice;
                Button ok = new Button();
                ok.Text = "OK";
                ok.DialogResult = DialogResult.OK;
                ok.SetBounds(272, 348, 75, 24);
                Button cancel = new Button();
                cancel.Text = "Cancel";
                cancel.DialogResult = DialogResult.Cancel;
                cancel.SetBounds(355, 348, 75, 24);
                form.Controls.AddRange(new Control[] { selector, ok, cancel });
                form.AcceptButton = ok;
                form.CancelButton = cancel;
                if (DialogResult.OK != form.ShowDialog(owner))
                    return;
                myPreferenceCategory.SelectDevice(selector.SelectedDevice);
                selector.ApplyProperties();
            }
        }
    }
}

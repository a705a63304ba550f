using System.Collections;

namespace DeviceManager
{
    // ClassDevices' other half: one DeviceInfo per member of the device information set.
    public partial class ClassDevices
    {
        protected unsafe void GetDeviceInfoArray()
        {
            ArrayList devices = new ArrayList();
            _SP_DEVINFO_DATA devinfo;

            for (uint i = 0; ; i++) {
                devinfo = new _SP_DEVINFO_DATA();
                devinfo.cbSize = (uint)sizeof(_SP_DEVINFO_DATA);
                if (Module.SetupDiEnumDeviceInfo(hDevInfo, i, &devinfo) == 0) {
                    if (System.Runtime.InteropServices.Marshal.GetLastWin32Error() == 259)	// ERROR_NO_MORE_ITEMS
                        break;
                    Module.ThrowWin32Exception("SetupDiEnumDeviceInfo");
                }
                devices.Add(new DeviceInfo(this, devinfo));
            }
            DeviceInfoArray = devices.ToArray(typeof(DeviceInfo)) as DeviceInfo[];
        }
    }
}

namespace DeviceManager
{
    // A device interface of a ClassDevices set: its path (SetupDiGetDeviceInterfaceDetail),
    // the name that CreateFile opens the device by.
    public partial class DeviceInterface
    {
        protected ClassDevices _ClassDevices;
        protected _SP_DEVICE_INTERFACE_DATA data;

        public DeviceInterface(ClassDevices classDevices, _SP_DEVICE_INTERFACE_DATA deviceInterfaceData)
        {
            _ClassDevices = classDevices;
            data = deviceInterfaceData;
        }

        public unsafe string DevicePath
        {
            get {
                uint cb = 0;

                fixed (_SP_DEVICE_INTERFACE_DATA* pdata = &data) {
                    if (Module.SetupDiGetDeviceInterfaceDetailA(_ClassDevices.hDevInfo, pdata, null, 0, &cb, null) == 0
                            && System.Runtime.InteropServices.Marshal.GetLastWin32Error() != 122)	// ERROR_INSUFFICIENT_BUFFER
                        Module.ThrowWin32Exception("SetupDiGetDeviceInterfaceDetail");
                    byte* pb = stackalloc byte[(int)cb];
                    _SP_DEVICE_INTERFACE_DETAIL_DATA_A* pdetail = (_SP_DEVICE_INTERFACE_DETAIL_DATA_A*)pb;
                    pdetail->cbSize = (uint)(System.IntPtr.Size == 8 ? 8 : 5);
                    if (Module.SetupDiGetDeviceInterfaceDetailA(_ClassDevices.hDevInfo, pdata, pdetail, cb, null, null) == 0)
                        Module.ThrowWin32Exception("SetupDiGetDeviceInterfaceDetail");
                    return new string(&pdetail->DevicePath);
                }
            }
        }
    }
}

using System.Collections;

namespace DeviceManager
{
    // DeviceInfo's other half: a member of a ClassDevices set, its device instance, its interfaces
    // of the set's class and its SetupAPI registry properties.
    public partial class DeviceInfo
    {
        public unsafe DeviceInfo(ClassDevices classDevices, _SP_DEVINFO_DATA deviceInfoData)
        {
            uint problem;
            uint status;

            _ClassDevices = classDevices;
            devinfo = deviceInfoData;
            if (Module.CM_Get_DevNode_Status(&status, &problem, devinfo.DevInst, 0) == 0)
                Status = status;
        }

        public DeviceInstance DeviceInstance
        {
            get {
                return new DeviceInstance(devinfo.DevInst);
            }
        }

        public unsafe DeviceInterface[] DeviceInterfaces
        {
            get {
                ArrayList interfaces = new ArrayList();
                _SP_DEVICE_INTERFACE_DATA data;

                fixed (_SP_DEVINFO_DATA* pdevinfo = &devinfo) {
                    for (uint i = 0; ; i++) {
                        data = new _SP_DEVICE_INTERFACE_DATA();
                        data.cbSize = (uint)sizeof(_SP_DEVICE_INTERFACE_DATA);
                        if (Module.SetupDiEnumDeviceInterfaces(_ClassDevices.hDevInfo, pdevinfo,
                                _ClassDevices.pguidClass, i, &data) == 0) {
                            if (System.Runtime.InteropServices.Marshal.GetLastWin32Error() == 259)	// ERROR_NO_MORE_ITEMS
                                break;
                            Module.ThrowWin32Exception("SetupDiEnumDeviceInterfaces");
                        }
                        interfaces.Add(new DeviceInterface(_ClassDevices, data));
                    }
                }
                return interfaces.ToArray(typeof(DeviceInterface)) as DeviceInterface[];
            }
        }

        protected unsafe void GetDeviceRegistryProperty(uint dwProperty, uint* pdwRegDataType, byte* pbProperty, uint cbProperty, uint* pcbRequired)
        {
            fixed (_SP_DEVINFO_DATA* pdevinfo = &devinfo) {
                if (Module.SetupDiGetDeviceRegistryPropertyA(_ClassDevices.hDevInfo, pdevinfo, dwProperty,
                        pdwRegDataType, pbProperty, cbProperty, pcbRequired) == 0)
                    Module.ThrowWin32Exception("SetupDiGetDeviceRegistryProperty");
            }
        }

        protected unsafe string GetDeviceRegistryPropertyString(uint dwProperty)
        {
            uint cb = 0;

            fixed (_SP_DEVINFO_DATA* pdevinfo = &devinfo)
                Module.SetupDiGetDeviceRegistryPropertyA(_ClassDevices.hDevInfo, pdevinfo, dwProperty, null, null, 0, &cb);
            byte* pb = stackalloc byte[(int)cb + 1];
            GetDeviceRegistryProperty(dwProperty, pb, cb);
            pb[cb] = 0;
            return new string((sbyte*)pb);
        }
    }
}

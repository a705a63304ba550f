/*
 * Wraps a SetupAPI device information set. Open asks SetupDiGetClassDevsA for the devices that
 * match a class GUID and the current Flags, then builds the DeviceInfo array that Devices returns.
 * OpenAllClasses and OpenInterfaceDevices each set one extra flag just before delegating to Open,
 * and Open clears it again. Close and Dispose destroy the set.
 */
using System;

namespace DeviceManager
{
    public partial class ClassDevices : IDisposable
    {
        protected unsafe internal void* hDevInfo;
        protected unsafe internal _GUID* pguidClass;
        protected uint Flags;
        protected DeviceInfo[] DeviceInfoArray;

        public unsafe ClassDevices()
        {
            // -1 marks that no set is open, which is the same value the API returns on failure.
            hDevInfo = (void*)-1;
            Flags = 2;
        }

        public virtual void Dispose()
        {
            GC.SuppressFinalize(this);
            Close();
        }

        public unsafe void Open(_GUID* pguid)
        {
            // Any set left from an earlier Open is destroyed before a new one replaces it.
            Close();
            pguidClass = pguid;
            hDevInfo = Module.SetupDiGetClassDevsA(pguid, null, null, Flags);
            Flags &= ~(4u | 0x10u);	// DIGCF_ALLCLASSES and DIGCF_DEVICEINTERFACE hold for this open only
            if (hDevInfo == (void*)-1)
                Module.ThrowWin32Exception("SetupDiGetClassDevs");
            GetDeviceInfoArray();
        }

        public unsafe void OpenAllClasses()
        {
            Flags |= 4;
            Open(null);
        }

        public unsafe void OpenInterfaceDevices(_GUID* pguid)
        {
            Flags |= 0x10;
            Open(pguid);
        }

        public unsafe void Close()
        {
            // Close does not touch DeviceInfoArray, so Devices still returns the last array after
            // closing.
            if (hDevInfo != (void*)-1) {
                Module.SetupDiDestroyDeviceInfoList(hDevInfo);
                hDevInfo = (void*)-1;
            }
        }

        public DeviceInfo[] Devices
        {
            get {
                return DeviceInfoArray;
            }
        }
    }
}

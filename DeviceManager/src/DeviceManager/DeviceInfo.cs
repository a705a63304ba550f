/*
 * Exposes properties of one entry in a device information set. The two flags test bits 13 and 14
 * of Status, and the two strings read registry property codes 12 and 0.
 */
using System.Runtime.InteropServices;

namespace DeviceManager
{
    public partial class DeviceInfo
    {
        protected ClassDevices _ClassDevices;
        protected _SP_DEVINFO_DATA devinfo;
        protected uint Status;

        protected unsafe void GetDeviceRegistryProperty(uint dwProperty, byte* pbProperty, uint cbProperty)
        {
            // Forwards the call with null as the second and last arguments, keeping only the
            // property code, the buffer and its byte size.
            GetDeviceRegistryProperty(dwProperty, null, pbProperty, cbProperty, null);
        }

        public bool IsDisableable
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get {
                return (Status >> 13 & 1) != 0;
            }
        }

        public bool IsRemovable
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get {
                return (Status >> 14 & 1) != 0;
            }
        }

        public string FriendlyName
        {
            get {
                return GetDeviceRegistryPropertyString(12);
            }
        }

        public string DeviceDescription
        {
            get {
                return GetDeviceRegistryPropertyString(0);
            }
        }
    
    }
}

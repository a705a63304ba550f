/*
 * Models one node in the device tree. It reads registry strings by property code, tests capability
 * bits, and follows parent, child, sibling and relation links to other nodes. Multi-string ID
 * lists are either split into strings or resolved back into instances. DriveIndexList and
 * HotPlugParent build on these walks: the first gathers drive indexes across children and
 * relations, and the second climbs parents to find the outermost hot-plug device.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Reflection;

namespace DeviceManager
{
    public partial class DeviceInstance
    {
        protected uint DevInst;
        protected uint Capabilities;
        protected uint Status;
        protected uint ProblemNumber;

        public unsafe static DeviceInstance FromDeviceInstanceId(string deviceInstanceId)
        {
            // The ID is copied into unmanaged ANSI memory for the pointer overload, and the
            // finally frees it whether the lookup returns or throws.
            nint hGlobal = Marshal.StringToHGlobalAnsi(deviceInstanceId);
            sbyte* szDeviceInstanceId = (sbyte*)hGlobal;
            try
            {
                return FromDeviceInstanceId(szDeviceInstanceId);
            }
            finally
            {
                Module.GlobalFree(szDeviceInstanceId);
            }
        }

        /// <summary>
        /// For each interface of each device in the GUID's interface set, opens the device path to
        /// read a device name and keys the owning instance by that name. A null name is skipped.
        /// Hashtable.Add throws on a duplicate key, so a repeated name aborts the whole map, and so
        /// does any path that Win32File cannot open. The finally still disposes the set.
        /// </summary>
        protected unsafe static Hashtable GetDevicesByDeviceName(_GUID* pguid)
        {
            Hashtable devicesByName = new Hashtable();
            ClassDevices classDevices = new ClassDevices();
            try
            {
                classDevices.OpenInterfaceDevices(pguid);
                DeviceInfo[] devices = classDevices.Devices;
                int deviceCount = devices.Length;
                for (int i = 0; i < deviceCount; i++)
                {
                    DeviceInfo deviceInfo = devices[i];
                    DeviceInstance deviceInstance = deviceInfo.DeviceInstance;
                    DeviceInterface[] interfaces = deviceInfo.DeviceInterfaces;
                    int interfaceCount = interfaces.Length;
                    for (int j = 0; j < interfaceCount; j++)
                    {
                        string deviceName = Win32File.GetDeviceName(interfaces[j].DevicePath);
                        if (deviceName != null)
                            devicesByName.Add(deviceName, deviceInstance);
                    }
                }
            }
            finally
            {
                classDevices.Dispose();
            }
            return devicesByName;
        }

        public DeviceInstance[] Children
        {
            get {
                // Follows FirstChild and then each NextSibling until it reaches null, so a node
                // with no child gives an empty array rather than null.
                ArrayList children = new ArrayList();
                DeviceInstance child = FirstChild;
                if (child != null) {
                    do {
                        children.Add(child);
                        child = child.NextSibling;
                    } while (child != null);
                }
                return children.ToArray(typeof(DeviceInstance)) as DeviceInstance[];
            }
        }

        public string DeviceDescription
        {
            get {
                // These codes are one higher than the codes DeviceInfo passes for its own
                // FriendlyName and DeviceDescription properties.
                return GetRegistryPropertyString(1);
            }
        }

        public string Service
        {
            get {
                return GetRegistryPropertyString(5);
            }
        }

        public string Class
        {
            get {
                return GetRegistryPropertyString(8);
            }
        }

        public string ClassGuid
        {
            get {
                return GetRegistryPropertyString(9);
            }
        }

        public string Driver
        {
            get {
                return GetRegistryPropertyString(10);
            }
        }

        public string FriendlyName
        {
            get {
                return GetRegistryPropertyString(13);
            }
        }

        public string PhysicalDeviceObjectName
        {
            get {
                return GetRegistryPropertyString(15);
            }
        }

        public bool IsLockSupported
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get {
                // Capabilities is a bit field, and each flag below tests one bit, from bit 0 here
                // up to bit 9 for IsNonDynamic.
                return (Capabilities & 1) != 0;
            }
        }

        public bool IsEjectSupported
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get {
                return (Capabilities >> 1 & 1) != 0;
            }
        }

        public bool IsRemovable
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get {
                return (Capabilities >> 2 & 1) != 0;
            }
        }

        public bool IsDockDevice
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get {
                return (Capabilities >> 3 & 1) != 0;
            }
        }

        public bool IsUniqueId
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get {
                return (Capabilities >> 4 & 1) != 0;
            }
        }

        public bool IsSilentInstall
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get {
                return (Capabilities >> 5 & 1) != 0;
            }
        }

        public bool IsRawDeviceOk
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get {
                return (Capabilities >> 6 & 1) != 0;
            }
        }

        public bool IsSurpriseRemovalOk
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get {
                return (Capabilities >> 7 & 1) != 0;
            }
        }

        public bool IsHardwareDisabled
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get {
                return (Capabilities >> 8 & 1) != 0;
            }
        }

        public bool IsNonDynamic
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get {
                return (Capabilities >> 9 & 1) != 0;
            }
        }

        public string EnumeratorName
        {
            get {
                return GetRegistryPropertyString(23);
            }
        }

        /// <summary>
        /// Splits a multi-string, which is a run of NUL-terminated strings ended by an extra NUL.
        /// For "A\0BC\0\0", the first pass reads length 1, adds "A" and steps 2 bytes. The second
        /// pass adds "BC" and steps 3 bytes onto the final NUL, which ends the loop with
        /// {"A","BC"}. A list that starts with NUL gives an empty array.
        /// </summary>
        protected unsafe static string[] IdArrayFromIdList(sbyte* pch)
        {
            ArrayList ids = new ArrayList();
            int length;

            if (*pch != 0) {
                do {
                    length = Module.lstrlenA(pch);
                    if (length > 0)
                        ids.Add(new string(pch, 0, length));
                    pch += length + 1;
                } while (*pch != 0);
            }
            return ids.ToArray(typeof(string)) as string[];
        }

        /// <summary>
        /// Walks the same multi-string layout as IdArrayFromIdList, but turns each ID into an
        /// instance through the pointer overload of FromDeviceInstanceId.
        /// </summary>
        protected unsafe static DeviceInstance[] DeviceInstanceArrayFromIdList(sbyte* pch)
        {
            ArrayList instances = new ArrayList();
            int length;

            if (*pch != 0) {
                do {
                    length = Module.lstrlenA(pch);
                    if (length > 0)
                        instances.Add(FromDeviceInstanceId(pch));
                    pch += length + 1;
                } while (*pch != 0);
            }
            return instances.ToArray(typeof(DeviceInstance)) as DeviceInstance[];
        }

        public string[] EjectRelationsIdList
        {
            get {
                // The same code feeds both the ID-list property and the instance-list property (4
                // here, 8 for removal), so each pair describes the same relations.
                return GetDeviceIdList(4);
            }
        }

        public string[] RemovalRelationsIdList
        {
            get {
                return GetDeviceIdList(8);
            }
        }

        public DeviceInstance[] EjectRelations
        {
            get {
                return GetDeviceList(4);
            }
        }

        public DeviceInstance[] RemovalRelations
        {
            get {
                return GetDeviceList(8);
            }
        }

        public int DriveIndexList
        {
            get {
                int drives;
                // Builds a bitmask in which bit n is set for drive index n, and a negative
                // DriveIndex adds nothing. With DriveIndex 2 the mask starts at 4, and a child
                // that reports index 5 adds 32, giving 36. Children, eject relations and removal
                // relations each expand recursively through their own DriveIndexList. C# masks the
                // shift count to five bits, so an index of 32 or more wraps onto a low bit.
                int driveIndex = DriveIndex;
                drives = 0;
                if (driveIndex >= 0)
                    drives = 1 << driveIndex;
                drives |= GetDriveIndexList(drives, Children);
                drives |= GetDriveIndexList(drives, EjectRelations);
                return drives | GetDriveIndexList(drives, RemovalRelations);
            }
        }

        /// <summary>
        /// ORs each listed device's full recursive mask into the incoming mask and returns the
        /// result. An empty list returns the mask unchanged.
        /// </summary>
        protected static int GetDriveIndexList(int drives, DeviceInstance[] list)
        {
            int count = list.Length;
            if (0 < count) {
                int i = 0;
                do {
                    drives |= list[i].DriveIndexList;
                    i++;
                } while (i < count);
            }
            return drives;
        }

        public bool IsHotPlug
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get {
                return ProblemNumber != 24 && IsRemovable && !IsSurpriseRemovalOk && !IsDockDevice;
            }
        }

        public DeviceInstance HotPlugParent
        {
            get {
                DeviceInstance device;
                DeviceInstance parent;

                try {
                    // First climbs from this device, itself included, to the nearest hot-plug
                    // device. It then keeps climbing while the parent is also hot-plug, so the
                    // result is the outermost device of that unbroken chain. Take A (not hot-plug)
                    // under B, B under C, and C under D, where B and C are hot-plug and D is not:
                    // starting at A gives C. If there is no hot-plug ancestor, or any exception
                    // occurs during the walk, the result is null.
                    device = this;
                    while (device != null && !device.IsHotPlug)
                        device = device.Parent;
                    if (device == null)
                        return null;
                    while (true) {
                        parent = device.Parent;
                        if (parent == null || !parent.IsHotPlug)
                            break;
                        device = parent;
                    }
                } catch (Exception) {
                    return null;
                }
                return device;
            }
        }

        public unsafe void RequestEject()
        {
            // Forwards the call with null as the first two arguments and 0 as the last.
            RequestEject(null, null, 0);
        }
    }
}

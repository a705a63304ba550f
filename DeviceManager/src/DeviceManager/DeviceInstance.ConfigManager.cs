using System;
using System.Collections;
using System.Runtime.InteropServices;

namespace DeviceManager
{
    // DeviceInstance's other half: a devnode of the configuration manager (cfgmgr32), its place in
    // the device tree, its registry properties, relations, drive and eject request.
    public partial class DeviceInstance
    {
        public unsafe DeviceInstance(uint devInst)
        {
            uint capabilities;
            uint cb = sizeof(uint);

            DevInst = devInst;
            fixed (uint* pStatus = &Status, pProblemNumber = &ProblemNumber)
                Module.CM_Get_DevNode_Status(pStatus, pProblemNumber, devInst, 0);
            if (Module.CM_Get_DevNode_Registry_PropertyA(devInst, 0x10, null, &capabilities, &cb, 0) == 0)	// CM_DRP_CAPABILITIES
                Capabilities = capabilities;
        }

        // A CONFIGRET that is not CR_SUCCESS.
        protected static void ThrowConfigRet(string msg, uint cr)
        {
            throw new ExternalException(msg + " : CONFIGRET 0x" + cr.ToString("X2"), (int)cr);
        }

        public unsafe static DeviceInstance FromDeviceInstanceId(sbyte* szDeviceInstanceId)
        {
            uint devInst;
            uint cr = Module.CM_Locate_DevNodeA(&devInst, szDeviceInstanceId, 0);
            if (cr != 0)
                ThrowConfigRet("CM_Locate_DevNode", cr);
            return new DeviceInstance(devInst);
        }

        public unsafe static Hashtable DiskDevicesByDeviceName
        {
            get {
                Guid guid = new Guid("53f56307-b6bf-11d0-94f2-00a0c91efb8b");	// GUID_DEVINTERFACE_DISK
                return GetDevicesByDeviceName((_GUID*)&guid);
            }
        }

        // CM_Get_Child / CM_Get_Sibling / CM_Get_Parent; null at the end (CR_NO_SUCH_DEVNODE).
        protected unsafe static DeviceInstance FromConfigRet(string msg, uint cr, uint devInst)
        {
            if (cr == 0x0D)
                return null;
            if (cr != 0)
                ThrowConfigRet(msg, cr);
            return new DeviceInstance(devInst);
        }

        public unsafe DeviceInstance FirstChild
        {
            get {
                uint devInst;
                return FromConfigRet("CM_Get_Child", Module.CM_Get_Child(&devInst, DevInst, 0), devInst);
            }
        }

        public unsafe DeviceInstance NextSibling
        {
            get {
                uint devInst;
                return FromConfigRet("CM_Get_Sibling", Module.CM_Get_Sibling(&devInst, DevInst, 0), devInst);
            }
        }

        public unsafe DeviceInstance Parent
        {
            get {
                uint devInst;
                return FromConfigRet("CM_Get_Parent", Module.CM_Get_Parent(&devInst, DevInst, 0), devInst);
            }
        }

        protected unsafe string GetRegistryPropertyString(int property)
        {
            uint cb = 0;
            uint cr = Module.CM_Get_DevNode_Registry_PropertyA(DevInst, (uint)property, null, null, &cb, 0);
            if (cr != 0 && cr != 0x1A)	// CR_BUFFER_SMALL
                ThrowConfigRet("CM_Get_DevNode_Registry_Property", cr);
            sbyte* psz = stackalloc sbyte[(int)cb + 1];
            cr = Module.CM_Get_DevNode_Registry_PropertyA(DevInst, (uint)property, null, psz, &cb, 0);
            if (cr != 0)
                ThrowConfigRet("CM_Get_DevNode_Registry_Property", cr);
            psz[cb] = 0;
            return new string(psz);
        }

        // The relations (ulFlags: CM_GETIDLIST_FILTER_*) as a list of device instance IDs ending with "\0".
        protected unsafe sbyte[] GetDeviceIdListBuffer(uint ulFlags)
        {
            sbyte* szDeviceId = stackalloc sbyte[201];	// MAX_DEVICE_ID_LEN + 1
            uint cr = Module.CM_Get_Device_IDA(DevInst, szDeviceId, 201, 0);
            if (cr != 0)
                ThrowConfigRet("CM_Get_Device_ID", cr);
            uint cch;
            cr = Module.CM_Get_Device_ID_List_SizeA(&cch, szDeviceId, ulFlags);
            if (cr != 0)
                ThrowConfigRet("CM_Get_Device_ID_List_Size", cr);
            sbyte[] buffer = new sbyte[cch + 2];
            fixed (sbyte* pch = buffer) {
                cr = Module.CM_Get_Device_ID_ListA(szDeviceId, pch, cch, ulFlags);
                if (cr != 0)
                    ThrowConfigRet("CM_Get_Device_ID_List", cr);
            }
            return buffer;
        }

        protected unsafe string[] GetDeviceIdList(uint ulFlags)
        {
            fixed (sbyte* pch = GetDeviceIdListBuffer(ulFlags))
                return IdArrayFromIdList(pch);
        }

        protected unsafe DeviceInstance[] GetDeviceList(uint ulFlags)
        {
            fixed (sbyte* pch = GetDeviceIdListBuffer(ulFlags))
                return DeviceInstanceArrayFromIdList(pch);
        }

        // The drive whose DOS device (QueryDosDevice "X:") is this device's physical device object; -1 if none.
        public unsafe int DriveIndex
        {
            get {
                string name;
                try {
                    name = PhysicalDeviceObjectName;
                } catch (Exception) {
                    return -1;
                }
                uint drives = Module.GetLogicalDrives();
                sbyte* szDrive = stackalloc sbyte[3];
                sbyte* szTarget = stackalloc sbyte[260];
                szDrive[1] = (sbyte)':';
                szDrive[2] = 0;
                for (int i = 0; i < 26; i++) {
                    if ((drives >> i & 1) == 0)
                        continue;
                    szDrive[0] = (sbyte)('A' + i);
                    if (Module.QueryDosDeviceA(szDrive, szTarget, 260) != 0 && new string(szTarget) == name)
                        return i;
                }
                return -1;
            }
        }

        public unsafe void RequestEject(int* pVetoType, sbyte* pszVetoName, uint ulNameLength)
        {
            uint cr = Module.CM_Request_Device_EjectA(DevInst, pVetoType, pszVetoName, ulNameLength, 0);
            if (cr != 0)
                ThrowConfigRet("CM_Request_Device_Eject", cr);
        }
    }
}

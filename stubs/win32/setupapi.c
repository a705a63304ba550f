/*
 * Stand-in for the Windows DLL setupapi.dll (device information sets): only the functions that this
 * project calls.
 *
 * The devices are those of the cfgmgr32 stand-in's tree. A set opened for the device interface class
 * GUID_DEVINTERFACE_DISK holds the disks (device IDs "USBSTOR\..."), each with one interface whose path
 * is "\\?\" + the device ID in lower case with '\' as '#' + "#{53f56307-b6bf-11d0-94f2-00a0c91efb8b}",
 * as Windows forms it; kernel32's CreateFileA opens it. A set opened for their setup class
 * GUID_DEVCLASS_DISKDRIVE (without DIGCF_DEVICEINTERFACE) holds the same disks. Sets of any other class are empty.
 */
#include <ctype.h>
#include <stddef.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

/* kernel32 and cfgmgr32 stand-ins */
void SetLastError(uint32_t err);
uint32_t CM_Locate_DevNodeA(uint32_t *pdn, const char *id, uint32_t flags);
uint32_t CM_Get_Child(uint32_t *pdn, uint32_t dn, uint32_t flags);
uint32_t CM_Get_Sibling(uint32_t *pdn, uint32_t dn, uint32_t flags);
uint32_t CM_Get_Device_IDA(uint32_t dn, char *buffer, uint32_t length, uint32_t flags);

#define ERROR_INVALID_PARAMETER 87
#define ERROR_INSUFFICIENT_BUFFER 122
#define ERROR_NO_MORE_ITEMS 259
#define ERROR_INVALID_USER_BUFFER 1784
#define ERROR_INVALID_HANDLE 6
#define DIGCF_DEVICEINTERFACE 0x10

typedef struct {
	uint32_t Data1;
	uint16_t Data2, Data3;
	uint8_t Data4[8];
} GUID;

typedef struct {
	uint32_t cbSize;
	GUID ClassGuid;
	uint32_t DevInst;
	uintptr_t Reserved;
} SP_DEVINFO_DATA;

typedef struct {
	uint32_t cbSize;
	GUID InterfaceClassGuid;
	uint32_t Flags;
	uintptr_t Reserved;
} SP_DEVICE_INTERFACE_DATA;

typedef struct {
	uint32_t cbSize;
	char DevicePath[1];
} SP_DEVICE_INTERFACE_DETAIL_DATA_A;

/* sizeof as Windows' headers give it (packed to 1 on 32-bit) */
#define DETAIL_CBSIZE (sizeof(void *) == 8 ? 8 : 5)

static const GUID disk_interface = { 0x53f56307, 0xb6bf, 0x11d0, { 0x94, 0xf2, 0x00, 0xa0, 0xc9, 0x1e, 0xfb, 0x8b } };
static const GUID disk_class = { 0x4d36e967, 0xe325, 0x11ce, { 0xbf, 0xc1, 0x08, 0x00, 0x2b, 0xe1, 0x03, 0x18 } };

#define SET_MAGIC 0x53657444u

struct set {
	uint32_t magic;
	GUID guid;
	int count;
	uint32_t devinst[64];
};

/* Add the disks of the subtree under dn (its children and their descendants). */
static void add_disks(struct set *s, uint32_t dn)
{
	char id[201];
	uint32_t child;
	int cr;
	for (cr = CM_Get_Child(&child, dn, 0); cr == 0 && s->count < 64; cr = CM_Get_Sibling(&child, child, 0)) {
		if (CM_Get_Device_IDA(child, id, sizeof id, 0) == 0 && strncmp(id, "USBSTOR\\", 8) == 0)
			s->devinst[s->count++] = child;
		add_disks(s, child);
	}
}

void *SetupDiGetClassDevsA(const GUID *guid, const char *enumerator, void *hwnd, uint32_t flags)
{
	struct set *s;
	uint32_t root;
	if (guid == NULL) {
		SetLastError(ERROR_INVALID_PARAMETER);
		return (void *)(intptr_t)-1;
	}
	s = calloc(1, sizeof *s);
	s->magic = SET_MAGIC;
	s->guid = *guid;
	if (memcmp(guid, (flags & DIGCF_DEVICEINTERFACE) ? &disk_interface : &disk_class, sizeof(GUID)) == 0
	    && CM_Locate_DevNodeA(&root, NULL, 0) == 0)
		add_disks(s, root);
	SetLastError(0);
	return s;
}

static struct set *get_set(void *h)
{
	struct set *s = h;
	if (s == NULL || s == (void *)(intptr_t)-1 || s->magic != SET_MAGIC) {
		SetLastError(ERROR_INVALID_HANDLE);
		return NULL;
	}
	return s;
}

int SetupDiDestroyDeviceInfoList(void *h)
{
	struct set *s = get_set(h);
	if (s == NULL)
		return 0;
	s->magic = 0;
	free(s);
	return 1;
}

int SetupDiEnumDeviceInfo(void *h, uint32_t index, SP_DEVINFO_DATA *data)
{
	struct set *s = get_set(h);
	if (s == NULL)
		return 0;
	if (data == NULL || data->cbSize != sizeof *data) {
		SetLastError(ERROR_INVALID_USER_BUFFER);
		return 0;
	}
	if (index >= (uint32_t)s->count) {
		SetLastError(ERROR_NO_MORE_ITEMS);
		return 0;
	}
	data->ClassGuid = disk_class;
	data->DevInst = s->devinst[index];
	data->Reserved = 0;
	SetLastError(0);
	return 1;
}

/* Each device of the set has one interface, of the set's class. */
int SetupDiEnumDeviceInterfaces(void *h, SP_DEVINFO_DATA *devinfo, const GUID *guid, uint32_t index,
                                SP_DEVICE_INTERFACE_DATA *data)
{
	struct set *s = get_set(h);
	int i, n = 0;
	if (s == NULL)
		return 0;
	if (guid == NULL || data == NULL || data->cbSize != sizeof *data) {
		SetLastError(ERROR_INVALID_USER_BUFFER);
		return 0;
	}
	for (i = 0; i < s->count && memcmp(guid, &s->guid, sizeof(GUID)) == 0; i++) {
		if (devinfo != NULL && devinfo->DevInst != s->devinst[i])
			continue;
		if (n++ == (int)index) {
			data->InterfaceClassGuid = *guid;
			data->Flags = 1; /* SPINT_ACTIVE */
			data->Reserved = s->devinst[i];
			SetLastError(0);
			return 1;
		}
	}
	SetLastError(ERROR_NO_MORE_ITEMS);
	return 0;
}

int SetupDiGetDeviceInterfaceDetailA(void *h, SP_DEVICE_INTERFACE_DATA *data, SP_DEVICE_INTERFACE_DETAIL_DATA_A *detail,
                                     uint32_t size, uint32_t *required, SP_DEVINFO_DATA *devinfo)
{
	struct set *s = get_set(h);
	char id[201], path[260];
	uint32_t need;
	char *p;
	if (s == NULL)
		return 0;
	if (data == NULL || data->cbSize != sizeof *data || CM_Get_Device_IDA((uint32_t)data->Reserved, id, sizeof id, 0) != 0) {
		SetLastError(ERROR_INVALID_PARAMETER);
		return 0;
	}
	snprintf(path, sizeof path, "\\\\?\\%s#{53f56307-b6bf-11d0-94f2-00a0c91efb8b}", id);
	for (p = path + 4; *p != '{'; p++)
		*p = *p == '\\' ? '#' : (char)tolower((unsigned char)*p);
	need = (uint32_t)(offsetof(SP_DEVICE_INTERFACE_DETAIL_DATA_A, DevicePath) + strlen(path) + 1);
	if (required)
		*required = need;
	if (detail == NULL ? size != 0 : detail->cbSize != DETAIL_CBSIZE) {
		SetLastError(ERROR_INVALID_USER_BUFFER);
		return 0;
	}
	if (detail == NULL || size < need) {
		SetLastError(ERROR_INSUFFICIENT_BUFFER);
		return 0;
	}
	strcpy(detail->DevicePath, path);
	if (devinfo != NULL) {
		if (devinfo->cbSize != sizeof *devinfo) {
			SetLastError(ERROR_INVALID_USER_BUFFER);
			return 0;
		}
		devinfo->ClassGuid = disk_class;
		devinfo->DevInst = (uint32_t)data->Reserved;
		devinfo->Reserved = 0;
	}
	SetLastError(0);
	return 1;
}

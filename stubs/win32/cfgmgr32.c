/*
 * Stand-in for the Windows DLL cfgmgr32.dll (the configuration manager's device tree): only the
 * functions that this project calls.
 *
 * The tree is made from the drives of the kernel32 stand-in. Under the root devnode each removable
 * drive X: has
 *   a hot-plug parent "USB\VID_0000&PID_0000\W32STUB_X" (capabilities REMOVABLE|EJECTSUPPORTED),
 *     with its child, the disk "USBSTOR\DISK&VEN_W32STUB&PROD_CARD&REV_1.00\W32STUB_X&0";
 *   the volume "STORAGE\VOLUME\W32STUB_X&0", the disk's removal relation, whose physical device
 *     object name is the drive's DOS device (kernel32 QueryDosDeviceA "X:").
 * CM_Request_Device_EjectA on a devnode of drive X: renames the entry "X:" to "X:.ejected" (replacing
 * an older one), so that the drive and its devnodes are gone; it vetoes (CR_REMOVE_VETOED,
 * PNP_VetoOutstandingOpen, the volume's ID) while this process holds a file open under the drive.
 */
#define _GNU_SOURCE
#include <dirent.h>
#include <ftw.h>
#include <limits.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <unistd.h>

/* kernel32 stand-in */
uint32_t GetLogicalDrives(void);
uint32_t GetDriveTypeA(const char *root);
uint32_t QueryDosDeviceA(const char *device, char *target, uint32_t size);

#define CR_SUCCESS 0x00
#define CR_INVALID_POINTER 0x03
#define CR_INVALID_FLAG 0x04
#define CR_INVALID_DEVNODE 0x05
#define CR_NO_SUCH_DEVNODE 0x0D
#define CR_FAILURE 0x13
#define CR_REMOVE_VETOED 0x17
#define CR_BUFFER_SMALL 0x1A
#define CR_NO_SUCH_VALUE 0x25

#define ROOT 1
#define NODE(drive, kind) (0x100u + (uint32_t)(drive) * 4 + (kind))
enum { HOTPLUG, DISK, VOLUME };

/* Is drive (0..25) a removable drive now? */
static int removable(int drive)
{
	char root[4] = { (char)('A' + drive), ':', '\\', 0 };
	return drive >= 0 && drive < 26 && (GetLogicalDrives() >> drive & 1) && GetDriveTypeA(root) == 2;
}

/* The drive of a devnode and its kind; -1 for the root, -2 for no devnode. */
static int node_drive(uint32_t dn, int *kind)
{
	if (dn == ROOT)
		return -1;
	if (dn < NODE(0, 0) || dn >= NODE(26, 0) || (dn - NODE(0, 0)) % 4 > VOLUME || !removable((dn - NODE(0, 0)) / 4))
		return -2;
	*kind = (int)((dn - NODE(0, 0)) % 4);
	return (int)((dn - NODE(0, 0)) / 4);
}

static int device_id(uint32_t dn, char *id, size_t size)
{
	static const char *formats[] = { "USB\\VID_0000&PID_0000\\W32STUB_%c",
		"USBSTOR\\DISK&VEN_W32STUB&PROD_CARD&REV_1.00\\W32STUB_%c&0", "STORAGE\\VOLUME\\W32STUB_%c&0" };
	int kind, drive = node_drive(dn, &kind);
	if (drive == -2)
		return 0;
	if (drive == -1)
		snprintf(id, size, "HTREE\\ROOT\\0");
	else
		snprintf(id, size, formats[kind], 'A' + drive);
	return 1;
}

/* A string result: copy it if it fits, else CR_BUFFER_SMALL; *length gets the size it needs. */
static uint32_t give(const void *value, uint32_t size, void *buffer, uint32_t *length)
{
	uint32_t room;
	if (length == NULL)
		return CR_INVALID_POINTER;
	room = *length;
	*length = size;
	if (buffer == NULL || room < size)
		return CR_BUFFER_SMALL;
	memcpy(buffer, value, size);
	return CR_SUCCESS;
}

uint32_t CM_Get_Device_IDA(uint32_t dn, char *buffer, uint32_t length, uint32_t flags)
{
	char id[201];
	if (!device_id(dn, id, sizeof id))
		return CR_NO_SUCH_DEVNODE;
	if (buffer == NULL)
		return CR_INVALID_POINTER;
	snprintf(buffer, length, "%s", id);
	return strlen(id) < length ? CR_SUCCESS : CR_BUFFER_SMALL;
}

uint32_t CM_Locate_DevNodeA(uint32_t *pdn, const char *id, uint32_t flags)
{
	char other[201];
	uint32_t dn;
	if (pdn == NULL)
		return CR_INVALID_POINTER;
	if (id == NULL || *id == 0 || strcasecmp(id, "HTREE\\ROOT\\0") == 0) {
		*pdn = ROOT;
		return CR_SUCCESS;
	}
	for (dn = NODE(0, 0); dn < NODE(26, 0); dn++)
		if (device_id(dn, other, sizeof other) && strcasecmp(id, other) == 0) {
			*pdn = dn;
			return CR_SUCCESS;
		}
	return CR_NO_SUCH_DEVNODE;
}

uint32_t CM_Get_DevNode_Status(uint32_t *status, uint32_t *problem, uint32_t dn, uint32_t flags)
{
	int kind, drive = node_drive(dn, &kind);
	if (status == NULL || problem == NULL)
		return CR_INVALID_POINTER;
	if (drive == -2)
		return CR_NO_SUCH_DEVNODE;
	/* DN_DRIVER_LOADED | DN_STARTED, and DN_DISABLEABLE | DN_REMOVABLE for the hot-plug parent */
	*status = 0x2 | 0x8 | (drive >= 0 && kind == HOTPLUG ? 0x2000 | 0x4000 : 0);
	*problem = 0;
	return CR_SUCCESS;
}

uint32_t CM_Get_DevNode_Registry_PropertyA(uint32_t dn, uint32_t property, uint32_t *type, void *buffer,
                                           uint32_t *length, uint32_t flags)
{
	static const char *descriptions[] = { "USB Mass Storage Device", "Disk drive", "Generic volume" };
	int kind = 0, drive = node_drive(dn, &kind);
	char text[64], volume[3] = { (char)('A' + drive), ':', 0 };
	uint32_t caps;
	if (drive == -2)
		return CR_NO_SUCH_DEVNODE;
	if (type)
		*type = 1; /* REG_SZ */
	switch (property) {
	case 0x01: /* CM_DRP_DEVICEDESC */
		snprintf(text, sizeof text, "%s", drive < 0 ? "Root" : descriptions[kind]);
		break;
	case 0x0D: /* CM_DRP_FRIENDLYNAME */
		if (drive < 0 || kind != DISK)
			return CR_NO_SUCH_VALUE;
		snprintf(text, sizeof text, "W32Stub Card USB Device");
		break;
	case 0x0F: /* CM_DRP_PHYSICAL_DEVICE_OBJECT_NAME */
		if (drive < 0)
			return CR_NO_SUCH_VALUE;
		if (kind == VOLUME) {
			if (QueryDosDeviceA(volume, text, sizeof text) == 0)
				return CR_NO_SUCH_VALUE;
		} else
			snprintf(text, sizeof text, kind == HOTPLUG ? "\\Device\\USBPDO-%d" : "\\Device\\%08x", drive + 1);
		break;
	case 0x10: /* CM_DRP_CAPABILITIES */
		if (type)
			*type = 4; /* REG_DWORD */
		caps = drive >= 0 && kind == HOTPLUG ? 0x2 | 0x4 : 0; /* CM_DEVCAP_EJECTSUPPORTED | CM_DEVCAP_REMOVABLE */
		return give(&caps, sizeof caps, buffer, length);
	default:
		return CR_NO_SUCH_VALUE;
	}
	return give(text, (uint32_t)strlen(text) + 1, buffer, length);
}

/* The devnodes of the present removable drives after drive `after`: the next hot-plug parent or 0. */
static uint32_t next_hotplug(int after)
{
	int i;
	for (i = after + 1; i < 26; i++)
		if (removable(i))
			return NODE(i, HOTPLUG);
	return 0;
}

static uint32_t answer(uint32_t *pdn, uint32_t dn)
{
	if (dn == 0)
		return CR_NO_SUCH_DEVNODE;
	*pdn = dn;
	return CR_SUCCESS;
}

uint32_t CM_Get_Parent(uint32_t *pdn, uint32_t dn, uint32_t flags)
{
	int kind, drive = node_drive(dn, &kind);
	if (pdn == NULL)
		return CR_INVALID_POINTER;
	if (drive == -2)
		return CR_INVALID_DEVNODE;
	return answer(pdn, drive < 0 ? 0 : kind == DISK ? NODE(drive, HOTPLUG) : ROOT);
}

uint32_t CM_Get_Child(uint32_t *pdn, uint32_t dn, uint32_t flags)
{
	int kind, drive = node_drive(dn, &kind);
	if (pdn == NULL)
		return CR_INVALID_POINTER;
	if (drive == -2)
		return CR_INVALID_DEVNODE;
	return answer(pdn, drive < 0 ? next_hotplug(-1) : kind == HOTPLUG ? NODE(drive, DISK) : 0);
}

uint32_t CM_Get_Sibling(uint32_t *pdn, uint32_t dn, uint32_t flags)
{
	int kind, drive = node_drive(dn, &kind);
	if (pdn == NULL)
		return CR_INVALID_POINTER;
	if (drive == -2)
		return CR_INVALID_DEVNODE;
	return answer(pdn, drive < 0 || kind == DISK ? 0 : kind == HOTPLUG ? NODE(drive, VOLUME) : next_hotplug(drive));
}

/* The relations of the device `filter` (ulFlags CM_GETIDLIST_FILTER_EJECTRELATIONS 4 or
 * _REMOVALRELATIONS 8) as a list of IDs ending with an empty one: the disk's removal relation is its volume. */
static uint32_t relations(const char *filter, uint32_t flags, char *list, uint32_t *size)
{
	uint32_t dn;
	int kind = 0, drive;
	if (filter == NULL)
		return CR_INVALID_POINTER;
	if (flags != 4 && flags != 8)
		return CR_INVALID_FLAG;
	if (CM_Locate_DevNodeA(&dn, filter, 0) != CR_SUCCESS)
		return CR_NO_SUCH_DEVNODE;
	drive = node_drive(dn, &kind);
	if (flags == 8 && drive >= 0 && kind == DISK)
		device_id(NODE(drive, VOLUME), list, 200);
	else
		list[0] = 0;
	*size = list[0] ? (uint32_t)strlen(list) + 2 : 1;
	list[*size - 1] = 0;
	return CR_SUCCESS;
}

uint32_t CM_Get_Device_ID_List_SizeA(uint32_t *length, const char *filter, uint32_t flags)
{
	char list[202];
	if (length == NULL)
		return CR_INVALID_POINTER;
	return relations(filter, flags, list, length);
}

uint32_t CM_Get_Device_ID_ListA(const char *filter, char *buffer, uint32_t length, uint32_t flags)
{
	char list[202];
	uint32_t size, cr = relations(filter, flags, list, &size);
	if (cr != CR_SUCCESS)
		return cr;
	if (buffer == NULL)
		return CR_INVALID_POINTER;
	if (length < size)
		return CR_BUFFER_SMALL;
	memcpy(buffer, list, size);
	return CR_SUCCESS;
}

/* Does this process hold a file open under the folder `dir` (/proc/self/fd)? */
static int in_use(const char *dir)
{
	char target[PATH_MAX];
	size_t n = strlen(dir);
	struct dirent *e;
	ssize_t len;
	int found = 0;
	DIR *d = opendir("/proc/self/fd");
	if (d == NULL)
		return 0;
	while (!found && (e = readdir(d)) != NULL) {
		if (e->d_name[0] == '.' || atoi(e->d_name) == dirfd(d))
			continue;
		len = readlinkat(dirfd(d), e->d_name, target, sizeof target - 1);
		if (len <= 0)
			continue;
		target[len] = 0;
		found = strncmp(target, dir, n) == 0 && (target[n] == 0 || target[n] == '/');
	}
	closedir(d);
	return found;
}

static int remove_entry(const char *path, const struct stat *st, int flag, struct FTW *ftw)
{
	return remove(path);
}

uint32_t CM_Request_Device_EjectA(uint32_t dn, int *vetoType, char *vetoName, uint32_t nameLength, uint32_t flags)
{
	int kind, drive = node_drive(dn, &kind);
	char name[3] = { (char)('A' + drive), ':', 0 }, ejected[16], dir[PATH_MAX];
	if (drive == -2)
		return CR_NO_SUCH_DEVNODE;
	if (drive == -1)
		return CR_INVALID_DEVNODE;
	if (realpath(name, dir) != NULL && in_use(dir)) {
		if (vetoType)
			*vetoType = 6; /* PNP_VetoOutstandingOpen */
		if (vetoName && nameLength > 0)
			device_id(NODE(drive, VOLUME), vetoName, nameLength);
		return CR_REMOVE_VETOED;
	}
	snprintf(ejected, sizeof ejected, "%s.ejected", name);
	nftw(ejected, remove_entry, 16, FTW_DEPTH | FTW_PHYS);
	if (rename(name, ejected) != 0)
		return CR_FAILURE;
	if (vetoType)
		*vetoType = 0; /* PNP_VetoTypeUnknown */
	if (vetoName && nameLength > 0)
		vetoName[0] = 0;
	return CR_SUCCESS;
}

/*
 * Stand-in for the Windows DLL kernel32.dll: only the functions that this project calls.
 *
 * Drives: a Windows drive "X:" is the entry named "X:" (a folder or a symlink) in the process's
 * current working directory. Its type comes from the environment variable W32STUB_DRIVETYPES, for
 * example "C=fixed;D=cdrom;N=remote"; letters not named there are removable. A drive's used bytes are
 * the bytes of the files under its folder and its free bytes those of the file system, so its total
 * is used + free.
 */
#define _GNU_SOURCE
#include <errno.h>
#include <ftw.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <sys/statvfs.h>

#define ERROR_PATH_NOT_FOUND 3
#define ERROR_NOT_READY 21

static __thread uint32_t last_error;

void SetLastError(uint32_t err)
{
	last_error = err;
	errno = (int)err;
}

uint32_t GetLastError(void)
{
	return last_error;
}

/* "X:", "X:\" or "X:/" (any case) -> 0..25; anything else -> -1. */
static int drive_root_index(const char *root)
{
	char c;
	if (root == NULL || root[0] == 0 || root[1] != ':')
		return -1;
	if (root[2] != 0 && !((root[2] == '\\' || root[2] == '/') && root[3] == 0))
		return -1;
	c = root[0] & ~0x20;
	return c >= 'A' && c <= 'Z' ? c - 'A' : -1;
}

static int drive_exists(int index)
{
	char name[3] = { (char)('A' + index), ':', 0 };
	struct stat st;
	return stat(name, &st) == 0 && S_ISDIR(st.st_mode);
}

uint32_t GetLogicalDrives(void)
{
	uint32_t mask = 0;
	int i;
	for (i = 0; i < 26; i++)
		if (drive_exists(i))
			mask |= 1u << i;
	return mask;
}

uint32_t GetDriveTypeA(const char *root)
{
	static const char *names[] = { "unknown", "noroot", "removable", "fixed", "remote", "cdrom", "ramdisk" };
	const char *set = getenv("W32STUB_DRIVETYPES");
	int index = drive_root_index(root), t;
	if (index < 0 || !drive_exists(index))
		return 1; /* DRIVE_NO_ROOT_DIR */
	while (set != NULL && *set) {
		if ((set[0] & ~0x20) == 'A' + index && set[1] == '=') {
			for (t = 0; t < 7; t++)
				if (strncasecmp(set + 2, names[t], strlen(names[t])) == 0)
					return (uint32_t)t;
		}
		set = strpbrk(set, ";,");
		if (set != NULL)
			set++;
	}
	return 2; /* DRIVE_REMOVABLE */
}

static uint64_t used_bytes;

static int add_file(const char *path, const struct stat *st, int flag, struct FTW *ftw)
{
	if (flag == FTW_F)
		used_bytes += (uint64_t)st->st_size;
	return 0;
}

/* A Windows path names the same entry here with '/' for '\'. */
static char *native_path(const char *path)
{
	char *p = strdup(path), *q;
	for (q = p; *q; q++)
		if (*q == '\\')
			*q = '/';
	return p;
}

int GetDiskFreeSpaceExA(const char *dir, uint64_t *freeToCaller, uint64_t *total, uint64_t *totalFree)
{
	struct statvfs vfs;
	char *path = native_path(dir);
	int index = drive_root_index(dir), ok = statvfs(path, &vfs) == 0;
	uint64_t avail = 0, all = 0;
	if (ok) {
		avail = (uint64_t)vfs.f_bavail * vfs.f_frsize;
		all = (uint64_t)vfs.f_blocks * vfs.f_frsize;
		if (index >= 0) {
			used_bytes = 0;
			nftw(path, add_file, 16, FTW_PHYS);
			all = used_bytes + avail;
		}
	}
	free(path);
	if (!ok) {
		SetLastError(index >= 0 ? ERROR_NOT_READY : ERROR_PATH_NOT_FOUND);
		return 0;
	}
	if (freeToCaller)
		*freeToCaller = avail;
	if (total)
		*total = all;
	if (totalFree)
		*totalFree = avail;
	return 1;
}

static __thread uint32_t error_mode;

uint32_t SetErrorMode(uint32_t mode)
{
	uint32_t old = error_mode;
	error_mode = mode;
	return old;
}

void *GlobalFree(void *mem)
{
	free(mem);
	return NULL;
}

/*
 * glue: the Windows directory, whose Media folder holds the system's sounds. It is the folder named
 * by the environment variable W32STUB_WINDIR, else the folder of this library (the program's folder).
 */
#include <dlfcn.h>
#include <libgen.h>

uint32_t GetWindowsDirectoryA(char *buffer, uint32_t size)
{
	const char *dir = getenv("W32STUB_WINDIR");
	char *self = NULL;
	Dl_info info;
	size_t n;
	if ((dir == NULL || dir[0] == 0) && dladdr((void *)GetWindowsDirectoryA, &info) && info.dli_fname != NULL)
		dir = dirname(self = strdup(info.dli_fname));
	if (dir == NULL)
		dir = ".";
	n = strlen(dir);
	if (n < size)
		memcpy(buffer, dir, n + 1);
	else
		n++;
	free(self);
	return (uint32_t)n;
}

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

/* ---- Solveto: GetTempFileName and FormatMessage (IOUtilities.GetTempFileName, Win32Error.GetMessage) ---- */
#include <fcntl.h>
#include <stdio.h>
#include <time.h>
#include <unistd.h>

#define ERROR_FILE_EXISTS 80
#define ERROR_INSUFFICIENT_BUFFER 122
#define ERROR_DIRECTORY 267
#define ERROR_MR_MID_NOT_FOUND 317

/* "<dir>/<first 3 of prefix><hex>.tmp": with unique 0 a new empty file is made (its number comes from
   the clock, counting up past names in use); otherwise the name is only built. Returns the number. */
uint32_t GetTempFileNameA(const char *dir, const char *prefix, uint32_t unique, char *tempFileName)
{
	char *path = native_path(dir);
	size_t n = strlen(path);
	uint32_t u = unique ? unique : (uint32_t)time(NULL) & 0xFFFF, i;
	struct stat st;
	int fd;
	while (n > 1 && path[n - 1] == '/')
		path[--n] = 0;
	if (stat(path, &st) != 0 || !S_ISDIR(st.st_mode)) {
		free(path);
		SetLastError(ERROR_DIRECTORY);
		return 0;
	}
	for (i = 0; i < 0x10000; i++, u = (u + 1) & 0xFFFF) {
		if (u == 0)
			u = 1;
		snprintf(tempFileName, 260, "%s/%.3s%X.tmp", path, prefix ? prefix : "", u);
		if (unique)
			break;
		fd = open(tempFileName, O_CREAT | O_EXCL | O_WRONLY, 0666);
		if (fd >= 0) {
			close(fd);
			break;
		}
		if (errno != EEXIST) {
			free(path);
			SetLastError(errno == EACCES ? 5 : ERROR_DIRECTORY);
			return 0;
		}
	}
	free(path);
	if (i == 0x10000) {
		SetLastError(ERROR_FILE_EXISTS);
		return 0;
	}
	return u;
}

/* Only FORMAT_MESSAGE_FROM_SYSTEM texts, for the system errors that this project names. */
uint32_t FormatMessageA(uint32_t flags, const void *source, uint32_t messageId, uint32_t languageId,
	char *buffer, uint32_t size, void *arguments)
{
	static const struct { uint32_t id; const char *text; } messages[] = {
		{ 0, "The operation completed successfully." },
		{ 2, "The system cannot find the file specified." },
		{ 3, "The system cannot find the path specified." },
		{ 5, "Access is denied." },
		{ 80, "The file exists." },
		{ 87, "The parameter is incorrect." },
		{ 122, "The data area passed to a system call is too small." },
		{ 183, "Cannot create a file when that file already exists." },
		{ 259, "No more data is available." },
		{ 267, "The directory name is invalid." },
	};
	size_t i, len;
	for (i = 0; i < sizeof messages / sizeof messages[0]; i++) {
		if (messages[i].id != messageId || !(flags & 0x1000))
			continue;
		len = strlen(messages[i].text) + 2;
		if (buffer == NULL || size < len + 1) {
			SetLastError(ERROR_INSUFFICIENT_BUFFER);
			return 0;
		}
		snprintf(buffer, size, "%s\r\n", messages[i].text);
		return (uint32_t)len;
	}
	SetLastError(ERROR_MR_MID_NOT_FOUND);
	return 0;
}

/*
 * Named mutexes and the memory that WM_COPYDATA crosses processes in.
 * A named mutex is a lock (flock) on the file w32stub-mutex.<uid>.<display>.<name> in $TMPDIR or /tmp:
 * one X display is one Windows session. The handle is the file descriptor, so CloseHandle closes it.
 * The copy memory is the POSIX shared memory /w32stub-copydata.<uid>, mapped at the same low address
 * (below 2^31, as only 32 bits of a message value cross X) in every process that maps it; the first
 * copy maps it when it creates its mutex, so that a second copy can copy data there for it.
 */
#include <fcntl.h>
#include <pthread.h>
#include <stdio.h>
#include <sys/file.h>
#include <sys/mman.h>
#include <unistd.h>

#define ERROR_ALREADY_EXISTS 183
#define COPYDATA_BASE ((void *)0x30000000)
#define COPYDATA_SIZE (256 * 1024)

static int copydata_fd = -1;

/* The copy memory at COPYDATA_BASE (mapped on the first call), or NULL; *fd is its lock. */
void *w32stub_copydata(int *fd)
{
	static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
	char name[64];
	void *p;
	pthread_mutex_lock(&lock);
	if (copydata_fd < 0) {
		snprintf(name, sizeof name, "/w32stub-copydata.%u", (unsigned)getuid());
		copydata_fd = shm_open(name, O_RDWR | O_CREAT | O_CLOEXEC, 0600);
		if (copydata_fd >= 0 && ftruncate(copydata_fd, COPYDATA_SIZE) == 0) {
			p = mmap(COPYDATA_BASE, COPYDATA_SIZE, PROT_READ | PROT_WRITE, MAP_SHARED, copydata_fd, 0);
			if (p != COPYDATA_BASE && p != MAP_FAILED)
				munmap(p, COPYDATA_SIZE);
			if (p != COPYDATA_BASE) {
				close(copydata_fd);
				copydata_fd = -1;
			}
		}
	}
	pthread_mutex_unlock(&lock);
	*fd = copydata_fd;
	return copydata_fd < 0 ? NULL : COPYDATA_BASE;
}

void *CreateMutexA(void *attributes, int initialOwner, const char *name)
{
	const char *dir = getenv("TMPDIR"), *display = getenv("DISPLAY");
	char path[4096], *q;
	int fd, n;
	if (name == NULL)
		return NULL;
	n = snprintf(path, sizeof path, "%s/w32stub-mutex.%u.", dir ? dir : "/tmp", (unsigned)getuid());
	snprintf(path + n, sizeof path - n, "%s.%s", display ? display : "", name);
	for (q = path + n; *q; q++)
		if (*q == '/')
			*q = '_';
	fd = open(path, O_RDWR | O_CREAT | O_CLOEXEC, 0600);
	if (fd < 0) {
		SetLastError(ERROR_PATH_NOT_FOUND);
		return NULL;
	}
	if (flock(fd, LOCK_EX | LOCK_NB) != 0) {
		SetLastError(ERROR_ALREADY_EXISTS);
	} else {
		w32stub_copydata(&n);
		SetLastError(0);
	}
	return (void *)(intptr_t)fd;
}

int CloseHandle(void *handle)
{
	return close((int)(intptr_t)handle) == 0;
}

/*
 * The Windows directory, whose Media folder holds the system's sounds. It is the folder named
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

/*
 * The device files of the setupapi/cfgmgr32 stand-in's disks, and the DOS device names of the
 * drives.
 * A disk's interface path (setupapi) ends in "#w32stub_<letter>&0#{guid}"; CreateFileA opens the
 * folder of that drive and the handle is the file descriptor (CloseHandle closes it).
 * QueryDosDeviceA("X:") names the drive's volume "\Device\HarddiskVolume<n>", n = index + 1.
 */
#include <fcntl.h>
#include <stdio.h>
#include <unistd.h>

#define ERROR_FILE_NOT_FOUND 2
#define ERROR_INVALID_HANDLE 6
#define ERROR_INVALID_FUNCTION 1
#define IOCTL_STORAGE_GET_DEVICE_NUMBER 0x2D1080

int lstrlenA(const char *s)
{
	return s == NULL ? 0 : (int)strlen(s);
}

void *CreateFileA(const char *name, uint32_t access, uint32_t share, void *security, uint32_t disposition,
                  uint32_t flags, void *templateFile)
{
	const char *p = name != NULL && strncmp(name, "\\\\?\\", 4) == 0 ? strstr(name, "#w32stub_") : NULL;
	char drive[3] = { p != NULL ? (char)(p[9] & ~0x20) : 0, ':', 0 };
	int fd = drive_root_index(drive) < 0 ? -1 : open(drive, O_RDONLY | O_DIRECTORY | O_CLOEXEC);
	if (fd < 0) {
		SetLastError(ERROR_FILE_NOT_FOUND);
		return (void *)(intptr_t)-1;
	}
	SetLastError(0);
	return (void *)(intptr_t)fd;
}

/* CloseHandle is the one above, with the named mutexes: it closes the descriptor. */

/* The drive (0..25) whose folder the descriptor opens, or -1. */
static int drive_of_fd(int fd)
{
	struct stat a, b;
	char name[3] = { 0, ':', 0 };
	int i;
	if (fstat(fd, &a) != 0)
		return -1;
	for (i = 0; i < 26; i++) {
		name[0] = (char)('A' + i);
		if (stat(name, &b) == 0 && a.st_dev == b.st_dev && a.st_ino == b.st_ino)
			return i;
	}
	return -1;
}

int DeviceIoControl(void *handle, uint32_t code, void *in, uint32_t inSize, void *out, uint32_t outSize,
                    uint32_t *returned, void *overlapped)
{
	int index = drive_of_fd((int)(intptr_t)handle);
	uint32_t *number = out;
	if (index < 0) {
		SetLastError(ERROR_INVALID_HANDLE);
		return 0;
	}
	if (code != IOCTL_STORAGE_GET_DEVICE_NUMBER) {
		SetLastError(ERROR_INVALID_FUNCTION);
		return 0;
	}
	if (out == NULL || outSize < 12) {
		SetLastError(ERROR_INSUFFICIENT_BUFFER);
		return 0;
	}
	number[0] = 7;                  /* FILE_DEVICE_DISK */
	number[1] = (uint32_t)index;    /* DeviceNumber */
	number[2] = 0;                  /* PartitionNumber: the whole disk */
	if (returned)
		*returned = 12;
	SetLastError(0);
	return 1;
}

uint32_t QueryDosDeviceA(const char *device, char *target, uint32_t size)
{
	int index = drive_root_index(device), n;
	char name[32];
	if (index < 0 || device[2] != 0 || !drive_exists(index)) {
		SetLastError(ERROR_FILE_NOT_FOUND);
		return 0;
	}
	n = snprintf(name, sizeof name, "\\Device\\HarddiskVolume%d", index + 1);
	if (target == NULL || size < (uint32_t)n + 2) {
		SetLastError(ERROR_INSUFFICIENT_BUFFER);
		return 0;
	}
	memcpy(target, name, (size_t)n + 1);
	target[n + 1] = 0;
	return (uint32_t)n + 2;
}

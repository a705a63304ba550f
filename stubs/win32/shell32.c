/*
 * Stand-in for the Windows DLL shell32.dll: only the functions that this project calls.
 *
 * An item id list (PIDL) here holds one item: the path ("X:\" for a drive, else a folder path of this
 * machine) as a string after the item's size, then the empty item that ends the list.
 *
 * Shell change notifications (SHChangeNotifyRegister, exported as "#2" as the code imports it by
 * ordinal, and SHChangeNotifyDeregister "#4"): a thread per registration polls kernel32's drives
 * (the "X:" entries in the working directory) and posts the registered message to the window through
 * user32, with wParam = the address of two PIDLs and lParam = the event: SHCNE_DRIVEADD when an entry
 * appears, SHCNE_MEDIAINSERTED when the folder of a removable or CD-ROM drive that was empty gets
 * content. These PIDLs lie below 2^31 (only 32 bits of a message value cross X) and stay valid.
 *
 * The folder browser (SHBrowseForFolderA) runs a folder picker: the shell command in the environment
 * variable W32STUB_FOLDERPICKER, by default zenity's, with $1 = the folder to start at and $2 = the
 * title. The folder it prints is the choice; no output or a nonzero exit is Cancel. Before it, the
 * browse callback gets BFFM_INITIALIZED and may send BFFM_SETSELECTIONA to set the start folder.
 */
#define _GNU_SOURCE
#include <dirent.h>
#include <pthread.h>
#include <spawn.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/mman.h>
#include <sys/wait.h>
#include <unistd.h>

#ifndef MAP_32BIT
#define MAP_32BIT 0
#endif

#define MAX_PATH 260
#define SHCNE_MEDIAINSERTED 0x20
#define SHCNE_DRIVEADD 0x100
#define BFFM_INITIALIZED 1
#define BFFM_SETSELECTIONA 0x466

extern char **environ;
uint32_t GetLogicalDrives(void);
uint32_t GetDriveTypeA(const char *root);
int PostMessageA(void *hwnd, uint32_t msg, uintptr_t wParam, intptr_t lParam);
typedef intptr_t (*w32stub_wndproc)(void *hwnd, uint32_t msg, uintptr_t wParam, intptr_t lParam);
void w32stub_local_window(void *hwnd, w32stub_wndproc proc);

/* Writes the PIDL of path to pidl (room for strlen(path) + 5 bytes). */
static void *make_pidl(void *pidl, const char *path)
{
	uint16_t cb = (uint16_t)(2 + strlen(path) + 1), end = 0;
	memcpy(pidl, &cb, 2);
	memcpy((char *)pidl + 2, path, cb - 2);
	memcpy((char *)pidl + cb, &end, 2);
	return pidl;
}

int SHGetPathFromIDListA(const void *pidl, char *path)
{
	uint16_t cb = 0;
	if (pidl != NULL)
		memcpy(&cb, pidl, 2);
	path[0] = 0;
	if (cb <= 2)
		return 0;
	strncat(path, (const char *)pidl + 2, MAX_PATH - 1);
	return 1;
}

/* The notification of one drive: wParam points at pidls, pidls[0] at pidl ("X:\"). */
struct drive_note {
	void *pidls[2];
	char pidl[12];
};

static struct drive_note *drive_notes;

struct watch {
	void *hwnd;
	uint32_t events, msg, drives, empty;
	volatile int stop;
	pthread_t thread;
};

static int drive_is_empty(int i)
{
	char name[3] = { (char)('A' + i), ':', 0 };
	DIR *dir = opendir(name);
	struct dirent *e;
	int empty = 1;
	while (dir != NULL && empty && (e = readdir(dir)) != NULL)
		empty = strcmp(e->d_name, ".") == 0 || strcmp(e->d_name, "..") == 0;
	if (dir != NULL)
		closedir(dir);
	return empty;
}

static void *watch_drives(void *arg)
{
	struct watch *w = arg;
	uint32_t drives = w->drives, empty = w->empty, now, t, event;
	int i;
	char root[4] = "A:\\";
	while (!w->stop) {
		usleep(100 * 1000);
		now = GetLogicalDrives();
		for (i = 0; i < 26; i++) {
			root[0] = (char)('A' + i);
			t = GetDriveTypeA(root);
			event = 0;
			if ((now & ~drives) & (1u << i))
				event = SHCNE_DRIVEADD;
			else if ((now & drives & empty) & (1u << i) && (t == 2 || t == 5) && !drive_is_empty(i))
				event = SHCNE_MEDIAINSERTED;
			if (drive_is_empty(i))
				empty |= 1u << i;
			else
				empty &= ~(1u << i);
			if (event & w->events)
				PostMessageA(w->hwnd, w->msg, (uintptr_t)drive_notes[i].pidls, event);
		}
		drives = now;
	}
	return NULL;
}

static void make_drive_notes(void)
{
	char root[4] = "A:\\";
	int i;
	drive_notes = mmap((void *)0x38000000, 26 * sizeof *drive_notes, PROT_READ | PROT_WRITE,
			MAP_PRIVATE | MAP_ANONYMOUS | MAP_32BIT, -1, 0);
	if (drive_notes == MAP_FAILED || (uintptr_t)drive_notes + 26 * sizeof *drive_notes > 0x80000000u) {
		drive_notes = NULL;
		return;
	}
	for (i = 0; i < 26; i++) {
		root[0] = (char)('A' + i);
		drive_notes[i].pidls[0] = make_pidl(drive_notes[i].pidl, root);
		drive_notes[i].pidls[1] = NULL;
	}
}

void *SHChangeNotifyRegister(void *hwnd, uint32_t sources, int events, uint32_t msg, uint32_t count,
		const void *entries) __asm__("\"#2\"");
void *SHChangeNotifyRegister(void *hwnd, uint32_t sources, int events, uint32_t msg, uint32_t count,
		const void *entries)
{
	static pthread_once_t once = PTHREAD_ONCE_INIT;
	struct watch *w;
	int i;
	pthread_once(&once, make_drive_notes);
	if (drive_notes == NULL || (w = calloc(1, sizeof *w)) == NULL)
		return NULL;
	w->hwnd = hwnd;
	w->events = (uint32_t)events;
	w->msg = msg;
	w->drives = GetLogicalDrives();
	for (i = 0; i < 26; i++)
		if (drive_is_empty(i))
			w->empty |= 1u << i;
	if (pthread_create(&w->thread, NULL, watch_drives, w) != 0) {
		free(w);
		return NULL;
	}
	return w;
}

int SHChangeNotifyDeregister(void *id) __asm__("\"#4\"");
int SHChangeNotifyDeregister(void *id)
{
	struct watch *w = id;
	if (w == NULL)
		return 0;
	w->stop = 1;
	pthread_join(w->thread, NULL);
	free(w);
	return 1;
}

void *ILCreateFromPathA(const char *path)
{
	void *pidl;
	if (path == NULL || path[0] == 0 || (pidl = malloc(strlen(path) + 5)) == NULL)
		return NULL;
	return make_pidl(pidl, path);
}

typedef struct {
	void *hwndOwner;
	const void *pidlRoot;
	char *pszDisplayName;
	const char *lpszTitle;
	uint32_t ulFlags;
	int (*lpfn)(void *hwnd, uint32_t msg, intptr_t lParam, intptr_t lpData);
	intptr_t lParam;
	int iImage;
} BROWSEINFOA;

static char browse_start[4096];
static char browse_window;

static intptr_t browse_proc(void *hwnd, uint32_t msg, uintptr_t wParam, intptr_t lParam)
{
	if (msg != BFFM_SETSELECTIONA || lParam == 0)
		return 0;
	if (wParam)
		strncpy(browse_start, (const char *)lParam, sizeof browse_start - 1);
	else
		SHGetPathFromIDListA((const void *)lParam, browse_start);
	return 1;
}

void *SHBrowseForFolderA(BROWSEINFOA *bi)
{
	const char *cmd = getenv("W32STUB_FOLDERPICKER");
	char out[4096], *argv[7];
	int fds[2], status = 1;
	size_t n = 0;
	ssize_t r;
	pid_t pid;
	posix_spawn_file_actions_t fa;
	if (cmd == NULL || cmd[0] == 0)
		cmd = "zenity --file-selection --directory --title=\"$2\" --filename=\"$1/\"";
	browse_start[0] = 0;
	w32stub_local_window(&browse_window, browse_proc);
	if (bi->lpfn != NULL)
		bi->lpfn(&browse_window, BFFM_INITIALIZED, 0, bi->lParam);
	w32stub_local_window(NULL, NULL);
	if (pipe(fds) != 0)
		return NULL;
	argv[0] = "sh"; argv[1] = "-c"; argv[2] = (char *)cmd; argv[3] = "sh";
	argv[4] = browse_start; argv[5] = (char *)(bi->lpszTitle ? bi->lpszTitle : ""); argv[6] = NULL;
	posix_spawn_file_actions_init(&fa);
	posix_spawn_file_actions_adddup2(&fa, fds[1], 1);
	posix_spawn_file_actions_addclose(&fa, fds[0]);
	posix_spawn_file_actions_addclose(&fa, fds[1]);
	if (posix_spawn(&pid, "/bin/sh", &fa, NULL, argv, environ) != 0)
		pid = -1;
	posix_spawn_file_actions_destroy(&fa);
	close(fds[1]);
	while (n < sizeof out - 1 && (r = read(fds[0], out + n, sizeof out - 1 - n)) > 0)
		n += (size_t)r;
	close(fds[0]);
	if (pid < 0 || waitpid(pid, &status, 0) != pid)
		status = 1;
	out[n] = 0;
	out[strcspn(out, "\n")] = 0;
	if (status != 0 || out[0] == 0)
		return NULL;
	if (bi->pszDisplayName != NULL) /* the folder's own name */
		snprintf(bi->pszDisplayName, MAX_PATH, "%.259s", strrchr(out, '/') ? strrchr(out, '/') + 1 : out);
	return ILCreateFromPathA(out);
}

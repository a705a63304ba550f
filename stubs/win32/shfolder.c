/*
 * Stand-in for the Windows DLL shfolder.dll: only the functions that this project calls.
 *
 * SHGetFolderPathA: My Pictures (CSIDL_MYPICTURES) is $HOME/Pictures, created (with its parents) when
 * CSIDL_FLAG_CREATE is given; otherwise S_FALSE if it does not exist. Other folders: E_INVALIDARG.
 */
#include <errno.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

#define MAX_PATH 260
#define CSIDL_MYPICTURES 0x27
#define CSIDL_FLAG_CREATE 0x8000
#define S_OK 0
#define S_FALSE 1
#define E_FAIL ((int32_t)0x80004005)
#define E_INVALIDARG ((int32_t)0x80070057)

int32_t SHGetFolderPathA(void *hwnd, int csidl, void *token, uint32_t flags, char *path)
{
	const char *home = getenv("HOME");
	char *p;
	struct stat st;
	path[0] = 0;
	if ((csidl & 0xff) != CSIDL_MYPICTURES)
		return E_INVALIDARG;
	if (home == NULL || snprintf(path, MAX_PATH, "%s/Pictures", home) >= MAX_PATH)
		return E_FAIL;
	if (stat(path, &st) == 0 && S_ISDIR(st.st_mode))
		return S_OK;
	if (!(csidl & CSIDL_FLAG_CREATE))
		return S_FALSE;
	for (p = strchr(path + 1, '/');; p = strchr(p + 1, '/')) {
		if (p != NULL)
			*p = 0;
		if (mkdir(path, 0777) != 0 && errno != EEXIST)
			return E_FAIL;
		if (p == NULL)
			return S_OK;
		*p = '/';
	}
}

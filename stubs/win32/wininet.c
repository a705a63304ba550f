/*
 * Stand-in for the Windows DLL wininet.dll: only the functions that this project calls.
 *
 * The machine is always on a LAN (InternetGetConnectedState gives LAN|CONFIGURED); autodial and
 * hang-up succeed without dialing. The "work offline" flag, the URL cache and the cookies live in a
 * plain folder: $W32STUB_WININET, or ~/.w32stub/wininet when that is not set:
 *   offline            exists while the user works offline
 *   cache/<name>       the files that CreateUrlCacheEntry names
 *   entries/<hash>     one committed cache entry each: URL, file, type, times, original URL,
 *                      extension (one line each), then the headers
 *   cookies/<host>     one "name=value" line per cookie of that host
 * Strings are the "A" (ANSI) forms; Mono passes them as UTF-8.
 */
#define _GNU_SOURCE
#include <dirent.h>
#include <errno.h>
#include <fcntl.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <unistd.h>

#define ERROR_FILE_NOT_FOUND 2
#define ERROR_INSUFFICIENT_BUFFER 122
#define ERROR_NO_MORE_ITEMS 259
#define ERROR_INVALID_PARAMETER 87
#define ERROR_INTERNET_INVALID_OPTION 12009

#define INTERNET_CONNECTION_LAN 0x02
#define INTERNET_CONNECTION_OFFLINE 0x20
#define INTERNET_CONNECTION_CONFIGURED 0x40
#define INTERNET_OPTION_CONNECTED_STATE 50
#define INTERNET_STATE_CONNECTED 0x01
#define INTERNET_STATE_DISCONNECTED_BY_USER 0x10

void SetLastError(uint32_t err);	/* kernel32 */
uint32_t GetLastError(void);

static int fail(uint32_t err)
{
	SetLastError(err);
	return 0;
}

/* $W32STUB_WININET or ~/.w32stub/wininet, followed by "/" and sub; its folders are created. */
static void store_path(char *out, size_t size, const char *sub)
{
	const char *root = getenv("W32STUB_WININET");
	char *p;
	if (root != NULL && root[0])
		snprintf(out, size, "%s/%s", root, sub);
	else
		snprintf(out, size, "%s/.w32stub/wininet/%s", getenv("HOME") ? getenv("HOME") : "/tmp", sub);
	for (p = out + 1; *p; p++) {
		if (*p == '/') {
			*p = 0;
			mkdir(out, 0777);
			*p = '/';
		}
	}
}

static int is_offline(void)
{
	char path[4096];
	store_path(path, sizeof path, "offline");
	return access(path, F_OK) == 0;
}

int InternetGetConnectedState(uint32_t *flags, uint32_t reserved)
{
	if (flags != NULL)
		*flags = INTERNET_CONNECTION_LAN | INTERNET_CONNECTION_CONFIGURED | (is_offline() ? INTERNET_CONNECTION_OFFLINE : 0);
	return 1;
}

int InternetAutodial(uint32_t flags, void *hwnd)
{
	return 1;
}

int InternetAutodialHangup(uint32_t reserved)
{
	return 1;
}

int InternetQueryOptionA(void *hInternet, uint32_t option, void *buffer, uint32_t *length)
{
	if (option != INTERNET_OPTION_CONNECTED_STATE)
		return fail(ERROR_INTERNET_INVALID_OPTION);
	if (buffer == NULL || *length < 4) {
		*length = 4;
		return fail(ERROR_INSUFFICIENT_BUFFER);
	}
	*(uint32_t *)buffer = is_offline() ? INTERNET_STATE_DISCONNECTED_BY_USER : INTERNET_STATE_CONNECTED;
	*length = 4;
	return 1;
}

/* INTERNET_CONNECTED_INFO { DWORD dwConnectedState; DWORD dwFlags; } */
int InternetSetOptionA(void *hInternet, uint32_t option, void *buffer, uint32_t length)
{
	char path[4096];
	if (option != INTERNET_OPTION_CONNECTED_STATE)
		return fail(ERROR_INTERNET_INVALID_OPTION);
	if (buffer == NULL || length < 8)
		return fail(ERROR_INVALID_PARAMETER);
	store_path(path, sizeof path, "offline");
	if (((uint32_t *)buffer)[0] & INTERNET_STATE_DISCONNECTED_BY_USER)
		close(open(path, O_CREAT | O_WRONLY, 0666));
	else
		unlink(path);
	return 1;
}

/* ---- URL cache ---- */

static uint64_t hash(const char *s)
{
	uint64_t h = 14695981039346656037ULL;
	for (; *s; s++)
		h = (h ^ (unsigned char)*s) * 1099511628211ULL;
	return h;
}

int CreateUrlCacheEntryA(const char *url, uint32_t expectedSize, const char *extension, char *fileName, uint32_t reserved)
{
	char dir[4096], base[128], ext[32] = "";
	const char *start, *end, *dot;
	size_t n = 0;
	int i, fd;
	if (url == NULL || fileName == NULL)
		return fail(ERROR_INVALID_PARAMETER);
	/* The last segment of the URL's path, without query, as Windows names cache files "page[1].htm". */
	start = strstr(url, "://");
	start = start ? strchr(start + 3, '/') : NULL;
	end = start ? start + strcspn(start, "?#") : NULL;
	if (start != NULL) {
		const char *s = end;
		while (s > start && s[-1] != '/')
			s--;
		start = s;
	}
	dot = NULL;
	for (; start != NULL && start < end && n < 60; start++) {
		char c = *start;
		if (c == '.')
			dot = start;
		base[n++] = (c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || c == '-' || c == '_' ? c : '_';
	}
	if (dot != NULL && start == end && end - dot < (long)sizeof ext) {
		memcpy(ext, dot + 1, end - dot - 1);
		ext[end - dot - 1] = 0;
		n -= end - dot;
	}
	base[n] = 0;
	if (n == 0)
		strcpy(base, "index");
	if (extension != NULL && extension[0])
		snprintf(ext, sizeof ext, "%s", extension);
	store_path(dir, sizeof dir, "cache/");
	for (i = 1; ; i++) {
		if (snprintf(fileName, 260, "%s%s[%d]%s%s", dir, base, i, ext[0] ? "." : "", ext) >= 260)
			return fail(ERROR_FILE_NOT_FOUND);	/* longer than MAX_PATH */
		fd = open(fileName, O_CREAT | O_EXCL | O_WRONLY, 0666);
		if (fd >= 0)
			break;
		if (errno != EEXIST)
			return fail(ERROR_FILE_NOT_FOUND);
	}
	close(fd);
	return 1;
}

int CommitUrlCacheEntryA(const char *url, const char *localFile, int64_t expireTime, int64_t lastModifiedTime,
	uint32_t entryType, const char *headers, uint32_t headerSize, const char *extension, const char *originalUrl)
{
	char path[4096], name[32];
	FILE *f;
	if (url == NULL)
		return fail(ERROR_INVALID_PARAMETER);
	if (localFile != NULL && access(localFile, F_OK) != 0)
		return fail(ERROR_FILE_NOT_FOUND);
	snprintf(name, sizeof name, "entries/%016llx", (unsigned long long)hash(url));
	store_path(path, sizeof path, name);
	f = fopen(path, "w");
	if (f == NULL)
		return fail(ERROR_FILE_NOT_FOUND);
	fprintf(f, "%s\n%s\n%u\n%lld\n%lld\n%s\n%s\n%s", url, localFile ? localFile : "", entryType,
		(long long)lastModifiedTime, (long long)expireTime, originalUrl ? originalUrl : "",
		extension ? extension : "", headers ? headers : "");
	fclose(f);
	return 1;
}

/* INTERNET_CACHE_ENTRY_INFOA, laid out as the project declares it (natural alignment). */
typedef struct {
	uint32_t dwStructSize;
	char *lpszSourceUrlName;
	char *lpszLocalFileName;
	uint32_t CacheEntryType;
	uint32_t dwUseCount;
	uint32_t dwHitRate;
	uint32_t dwSizeLow;
	uint32_t dwSizeHigh;
	uint64_t LastModifiedTime;
	uint64_t ExpireTime;
	uint64_t LastAccessTime;
	uint64_t LastSyncTime;
	char *lpHeaderInfo;
	uint32_t dwHeaderInfoSize;
	char *lpszFileExtension;
	uint32_t dwExemptDelta;
} CACHE_ENTRY;

typedef struct {
	struct dirent **names;
	int count;
	int next;
} FIND;

static int not_dot(const struct dirent *d)
{
	return d->d_name[0] != '.';
}

/* Fills buffer (when it is big enough) from the entry file; returns the bytes the entry needs, 0 if unreadable. */
static uint32_t read_entry(const char *name, void *buffer, uint32_t size)
{
	char sub[300], path[4096], *text = NULL, *line[7], *p;
	size_t len = 0;
	uint32_t need;
	int i;
	FILE *f;
	CACHE_ENTRY *e = buffer;
	struct stat st;
	snprintf(sub, sizeof sub, "entries/%s", name);
	store_path(path, sizeof path, sub);
	f = fopen(path, "r");
	if (f == NULL)
		return 0;
	if (getdelim(&text, &len, 0, f) < 0) {
		fclose(f);
		free(text);
		return 0;
	}
	fclose(f);
	for (p = text, i = 0; i < 7; i++) {
		line[i] = p;
		p += strcspn(p, "\n");
		if (*p)
			*p++ = 0;
	}
	/* line: 0 url, 1 file, 2 type, 3 last modified, 4 expires, 5 original URL, 6 extension; p: headers */
	need = sizeof(CACHE_ENTRY) + strlen(line[0]) + strlen(line[1]) + strlen(line[6]) + strlen(p) + 4;
	if (buffer != NULL && size >= need) {
		char *s = (char *)(e + 1);
		memset(e, 0, sizeof *e);
		e->dwStructSize = sizeof *e;
		e->lpszSourceUrlName = strcpy(s, line[0]);
		s += strlen(s) + 1;
		e->lpszLocalFileName = strcpy(s, line[1]);
		s += strlen(s) + 1;
		e->lpszFileExtension = strcpy(s, line[6]);
		s += strlen(s) + 1;
		e->lpHeaderInfo = strcpy(s, p);
		e->dwHeaderInfoSize = strlen(p);
		e->CacheEntryType = strtoul(line[2], NULL, 10);
		e->LastModifiedTime = strtoll(line[3], NULL, 10);
		e->ExpireTime = strtoll(line[4], NULL, 10);
		if (stat(line[1], &st) == 0) {
			e->dwSizeLow = (uint32_t)st.st_size;
			e->dwSizeHigh = (uint32_t)((uint64_t)st.st_size >> 32);
		}
	}
	free(text);
	return need;
}

/* Copies the enumeration's next entry; the position moves on only when the entry was copied. */
static int find_next(FIND *find, void *buffer, uint32_t *size)
{
	uint32_t need;
	while (find->next < find->count) {
		need = read_entry(find->names[find->next]->d_name, buffer, *size);
		if (need == 0) {
			find->next++;
			continue;
		}
		if (buffer == NULL || *size < need) {
			*size = need;
			return fail(ERROR_INSUFFICIENT_BUFFER);
		}
		find->next++;
		return 1;
	}
	return fail(ERROR_NO_MORE_ITEMS);
}

int FindCloseUrlCache(void *handle)
{
	FIND *find = handle;
	int i;
	if (find == NULL)
		return 0;
	for (i = 0; i < find->count; i++)
		free(find->names[i]);
	free(find->names);
	free(find);
	return 1;
}

void *FindFirstUrlCacheEntryA(const char *pattern, void *buffer, uint32_t *size)
{
	char dir[4096];
	FIND *find = calloc(1, sizeof *find);
	store_path(dir, sizeof dir, "entries/");
	find->count = scandir(dir, &find->names, not_dot, alphasort);
	if (find->count < 0)
		find->count = 0;
	if (!find_next(find, buffer, size)) {
		uint32_t err = GetLastError();
		FindCloseUrlCache(find);
		SetLastError(err);
		return NULL;
	}
	return find;
}

int FindNextUrlCacheEntryA(void *handle, void *buffer, uint32_t *size)
{
	if (handle == NULL)
		return fail(ERROR_INVALID_PARAMETER);
	return find_next(handle, buffer, size);
}

/* ---- cookies: one file per host ---- */

static void cookie_path(char *out, size_t size, const char *url)
{
	char sub[300];
	const char *host = strstr(url, "://");
	size_t n;
	host = host ? host + 3 : url;
	n = strcspn(host, ":/?#");
	snprintf(sub, sizeof sub, "cookies/%.*s", (int)(n < 255 ? n : 255), host);
	store_path(out, size, sub);
}

int InternetSetCookieA(const char *url, const char *name, const char *data)
{
	char path[4096], cookie[4096], line[4096], *out = NULL;
	size_t outlen = 0, namelen;
	FILE *f, *mem;
	if (url == NULL || data == NULL)
		return fail(ERROR_INVALID_PARAMETER);
	if (name != NULL && name[0])
		snprintf(cookie, sizeof cookie, "%s=%s", name, data);
	else
		snprintf(cookie, sizeof cookie, "%s", data);
	cookie[strcspn(cookie, ";\r\n")] = 0;	/* attributes (expires, path ...) are not kept */
	namelen = strcspn(cookie, "=");
	cookie_path(path, sizeof path, url);
	mem = open_memstream(&out, &outlen);
	f = fopen(path, "r");
	while (f != NULL && fgets(line, sizeof line, f) != NULL)
		if (strncmp(line, cookie, namelen) != 0 || line[namelen] != '=')
			fputs(line, mem);
	if (f != NULL)
		fclose(f);
	fprintf(mem, "%s\n", cookie);
	fclose(mem);
	f = fopen(path, "w");
	if (f == NULL) {
		free(out);
		return fail(ERROR_FILE_NOT_FOUND);
	}
	fputs(out, f);
	fclose(f);
	free(out);
	return 1;
}

/* All cookies of the URL's host as "n=v; n2=v2"; the name argument is unused, as on Windows. */
int InternetGetCookieA(const char *url, const char *name, char *data, uint32_t *size)
{
	char path[4096], line[4096], *all = NULL;
	size_t len = 0;
	FILE *f, *mem;
	if (url == NULL || size == NULL)
		return fail(ERROR_INVALID_PARAMETER);
	cookie_path(path, sizeof path, url);
	f = fopen(path, "r");
	if (f == NULL)
		return fail(ERROR_NO_MORE_ITEMS);
	mem = open_memstream(&all, &len);
	while (fgets(line, sizeof line, f) != NULL) {
		line[strcspn(line, "\r\n")] = 0;
		if (line[0])
			fprintf(mem, "%s%s", ftell(mem) ? "; " : "", line);
	}
	fclose(f);
	fclose(mem);
	if (len == 0) {
		free(all);
		return fail(ERROR_NO_MORE_ITEMS);
	}
	if (data == NULL || *size < len + 1) {
		*size = len + 1;
		free(all);
		return fail(ERROR_INSUFFICIENT_BUFFER);
	}
	memcpy(data, all, len + 1);
	*size = len + 1;
	free(all);
	return 1;
}

/*
 * Stand-in for the Windows DLL user32.dll: only the functions that this project calls.
 *
 * Windows messages: a Mono window handle is an X11 window id, and an X ClientMessage of type
 * "_SWF_PostMessageAtom" (format 32, data.l = {hwnd, msg, wParam, lParam}) sent to that window reaches
 * its WndProc as that message, from any process on the same display. Only 32 bits of each value cross.
 */
#include <pthread.h>
#include <stdint.h>
#include <X11/Xlib.h>

static pthread_mutex_t display_lock = PTHREAD_MUTEX_INITIALIZER;
static Display *display;

/* The X connection that every message of this process goes through; NULL without a display. */
Display *w32stub_display(void)
{
	pthread_mutex_lock(&display_lock);
	if (display == NULL)
		display = XOpenDisplay(NULL);
	pthread_mutex_unlock(&display_lock);
	return display;
}

int PostMessageA(void *hwnd, uint32_t msg, uintptr_t wParam, intptr_t lParam)
{
	Display *dpy = w32stub_display();
	XEvent ev = { 0 };
	int ok;
	if (dpy == NULL || hwnd == NULL)
		return 0;
	pthread_mutex_lock(&display_lock);
	ev.xclient.type = ClientMessage;
	ev.xclient.window = (Window)(uintptr_t)hwnd;
	ev.xclient.message_type = XInternAtom(dpy, "_SWF_PostMessageAtom", False);
	ev.xclient.format = 32;
	ev.xclient.data.l[0] = (long)(uintptr_t)hwnd;
	ev.xclient.data.l[1] = (long)msg;
	ev.xclient.data.l[2] = (long)wParam;
	ev.xclient.data.l[3] = (long)lParam;
	ok = XSendEvent(dpy, (Window)(uintptr_t)hwnd, False, NoEventMask, &ev) != 0;
	XFlush(dpy);
	pthread_mutex_unlock(&display_lock);
	return ok;
}

/*
 * glue: monitors. There is one monitor, the X screen: its work area is the root window's
 * _NET_WORKAREA where a window manager sets it, else the whole screen.
 */
#include <string.h>
#include <X11/Xatom.h>

#define MONITOR_DEFAULTTONULL 0
#define MONITORINFOF_PRIMARY 1
#define THE_MONITOR ((void *)(uintptr_t)0x10001)

typedef struct { int32_t left, top, right, bottom; } RECT;
typedef struct {
	uint32_t cbSize;
	RECT rcMonitor, rcWork;
	uint32_t dwFlags;
	char szDevice[32]; /* MONITORINFOEXA only */
} MONITORINFOEXA;

void *MonitorFromRect(const RECT *rc, uint32_t flags)
{
	Display *dpy = w32stub_display();
	int on;
	if (dpy == NULL)
		return NULL;
	on = rc->left < DisplayWidth(dpy, DefaultScreen(dpy)) && rc->right > 0 &&
		rc->top < DisplayHeight(dpy, DefaultScreen(dpy)) && rc->bottom > 0;
	return on || flags != MONITOR_DEFAULTTONULL ? THE_MONITOR : NULL;
}

void *MonitorFromWindow(void *hwnd, uint32_t flags)
{
	return w32stub_display() != NULL && (hwnd != NULL || flags != MONITOR_DEFAULTTONULL) ? THE_MONITOR : NULL;
}

int GetMonitorInfoA(void *monitor, MONITORINFOEXA *mi)
{
	Display *dpy = w32stub_display();
	Atom type;
	int format;
	unsigned long n, after;
	unsigned char *data = NULL;
	long *area;
	if (dpy == NULL || monitor != THE_MONITOR || mi == NULL || mi->cbSize < 40)
		return 0;
	pthread_mutex_lock(&display_lock);
	mi->rcMonitor.left = mi->rcMonitor.top = 0;
	mi->rcMonitor.right = DisplayWidth(dpy, DefaultScreen(dpy));
	mi->rcMonitor.bottom = DisplayHeight(dpy, DefaultScreen(dpy));
	mi->rcWork = mi->rcMonitor;
	if (XGetWindowProperty(dpy, DefaultRootWindow(dpy), XInternAtom(dpy, "_NET_WORKAREA", False), 0, 4, False,
			XA_CARDINAL, &type, &format, &n, &after, &data) == Success && data != NULL && format == 32 && n >= 4) {
		area = (long *)data;
		mi->rcWork.left = (int32_t)area[0];
		mi->rcWork.top = (int32_t)area[1];
		mi->rcWork.right = (int32_t)(area[0] + area[2]);
		mi->rcWork.bottom = (int32_t)(area[1] + area[3]);
	}
	if (data != NULL)
		XFree(data);
	pthread_mutex_unlock(&display_lock);
	mi->dwFlags = MONITORINFOF_PRIMARY;
	if (mi->cbSize >= sizeof *mi)
		strcpy(mi->szDevice, "\\\\.\\DISPLAY1");
	return 1;
}

/*
 * glue2: FindWindowA and SendMessageA.
 * FindWindowA finds the top-level X window whose WM_NAME is the name (the class is not looked at) and
 * returns its child, as a Mono window's handle is the child of its top-level X window.
 * SendMessageA calls the window procedure of a window that a stand-in of this process registered with
 * w32stub_local_window directly (as Windows does within a thread), and posts to any other window.
 * For WM_COPYDATA it first copies the COPYDATASTRUCT and its data into kernel32's copy memory, which
 * the receiver maps at the same address, and posts that address; so it returns before the receiver
 * has read it.
 */
#include <string.h>
#include <sys/file.h>
#include <X11/Xutil.h>

#define WM_COPYDATA 0x4A

typedef struct {
	uintptr_t dwData;
	uint32_t cbData;
	void *lpData;
} COPYDATASTRUCT;

typedef intptr_t (*w32stub_wndproc)(void *hwnd, uint32_t msg, uintptr_t wParam, intptr_t lParam);

static void *local_hwnd;
static w32stub_wndproc local_proc;

void *w32stub_copydata(int *fd);

void w32stub_local_window(void *hwnd, w32stub_wndproc proc)
{
	local_hwnd = hwnd;
	local_proc = proc;
}

void *FindWindowA(const char *className, const char *windowName)
{
	Display *dpy = w32stub_display();
	Window root, parent, *children = NULL, *sub, found = 0;
	unsigned int n, m, i;
	char *name;
	if (dpy == NULL || windowName == NULL)
		return NULL;
	pthread_mutex_lock(&display_lock);
	if (XQueryTree(dpy, DefaultRootWindow(dpy), &root, &parent, &children, &n)) {
		for (i = 0; i < n && found == 0; i++) {
			if (XFetchName(dpy, children[i], &name) && name != NULL) {
				if (strcmp(name, windowName) == 0) {
					found = children[i];
					if (XQueryTree(dpy, found, &root, &parent, &sub, &m) && sub != NULL) {
						if (m > 0)
							found = sub[0];
						XFree(sub);
					}
				}
				XFree(name);
			}
		}
		if (children != NULL)
			XFree(children);
	}
	pthread_mutex_unlock(&display_lock);
	return (void *)(uintptr_t)found;
}

/* Copies *cds and its data into the copy memory; returns the copy's address there, or 0. */
static intptr_t copy_data(const COPYDATASTRUCT *cds)
{
	int fd;
	char *base = w32stub_copydata(&fd);
	uint32_t *next = (uint32_t *)base, at;
	size_t size = sizeof *cds + cds->cbData;
	COPYDATASTRUCT *copy;
	if (base == NULL || size > 256 * 1024 - 64)
		return 0;
	flock(fd, LOCK_EX);
	at = (*next + 15) & ~15u;
	if (at < 64 || at + size > 256 * 1024)
		at = 64;
	*next = at + (uint32_t)size;
	copy = (COPYDATASTRUCT *)(base + at);
	copy->dwData = cds->dwData;
	copy->cbData = cds->cbData;
	copy->lpData = copy + 1;
	memcpy(copy + 1, cds->lpData, cds->cbData);
	flock(fd, LOCK_UN);
	return (intptr_t)copy;
}

intptr_t SendMessageA(void *hwnd, uint32_t msg, uintptr_t wParam, intptr_t lParam)
{
	if (hwnd != NULL && hwnd == local_hwnd)
		return local_proc(hwnd, msg, wParam, lParam);
	if (msg == WM_COPYDATA) {
		lParam = copy_data((const COPYDATASTRUCT *)lParam);
		if (lParam == 0)
			return 0;
	}
	return PostMessageA(hwnd, msg, wParam, lParam) && msg == WM_COPYDATA;
}

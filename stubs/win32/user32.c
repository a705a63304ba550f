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

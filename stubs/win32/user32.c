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

/* ---- Solveto: RegisterHotKey / UnregisterHotKey (HotKey) ----
 * A hot key is an X key grab on the root window of this process's X connection (with and without
 * Caps Lock and Num Lock, which Windows ignores). A thread reads the grabbed key presses and posts
 * WM_HOTKEY (wParam = id, lParam = (vk << 16) | modifiers) to the registering window. */
#include <poll.h>
#include <stdlib.h>
#include <X11/keysym.h>

#define WM_HOTKEY 0x0312
#define ERROR_HOTKEY_ALREADY_REGISTERED 1409
#define ERROR_HOTKEY_NOT_REGISTERED 1419
void SetLastError(uint32_t err);	/* kernel32 */

struct hotkey { void *hwnd; int id, mods, vk; KeyCode code; unsigned int mask; struct hotkey *next; };
static struct hotkey *hotkeys;
static int hotkey_thread_started, grab_failed;

static KeySym vk_keysym(int vk)
{
	static const struct { int vk; KeySym sym; } keys[] = {
		{ 0x08, XK_BackSpace }, { 0x09, XK_Tab }, { 0x0D, XK_Return }, { 0x13, XK_Pause }, { 0x1B, XK_Escape },
		{ 0x20, XK_space }, { 0x21, XK_Prior }, { 0x22, XK_Next }, { 0x23, XK_End }, { 0x24, XK_Home },
		{ 0x25, XK_Left }, { 0x26, XK_Up }, { 0x27, XK_Right }, { 0x28, XK_Down }, { 0x2C, XK_Print },
		{ 0x2D, XK_Insert }, { 0x2E, XK_Delete },
	};
	size_t i;
	if ((vk >= '0' && vk <= '9') || (vk >= 'A' && vk <= 'Z'))
		return vk >= 'A' ? XK_a + (vk - 'A') : XK_0 + (vk - '0');
	if (vk >= 0x60 && vk <= 0x69)
		return XK_KP_0 + (vk - 0x60);
	if (vk >= 0x70 && vk <= 0x87)
		return XK_F1 + (vk - 0x70);
	for (i = 0; i < sizeof keys / sizeof keys[0]; i++)
		if (keys[i].vk == vk)
			return keys[i].sym;
	return NoSymbol;
}

static unsigned int mods_mask(int mods)
{
	return (mods & 1 ? Mod1Mask : 0) | (mods & 2 ? ControlMask : 0) | (mods & 4 ? ShiftMask : 0) | (mods & 8 ? Mod4Mask : 0);
}

static int on_grab_error(Display *dpy, XErrorEvent *e)
{
	grab_failed = 1;
	return 0;
}

/* With grab set, grabs the key with each lock combination, else ungrabs it; returns 0 if X refused. */
static int grab(Display *dpy, KeyCode code, unsigned int mask, int set)
{
	static const unsigned int locks[] = { 0, LockMask, Mod2Mask, LockMask | Mod2Mask };
	Window root = DefaultRootWindow(dpy);
	XErrorHandler old = XSetErrorHandler(on_grab_error);
	size_t i;
	grab_failed = 0;
	for (i = 0; i < 4; i++) {
		if (set)
			XGrabKey(dpy, code, mask | locks[i], root, False, GrabModeAsync, GrabModeAsync);
		else
			XUngrabKey(dpy, code, mask | locks[i], root);
	}
	XSync(dpy, False);
	XSetErrorHandler(old);
	return !grab_failed;
}

static void *hotkey_loop(void *arg)
{
	Display *dpy = arg;
	struct pollfd pfd = { ConnectionNumber(dpy), POLLIN, 0 };
	for (;;) {
		struct hotkey hit[8];
		int n = 0, i;
		XEvent ev;
		poll(&pfd, 1, 100);
		pthread_mutex_lock(&display_lock);
		while (XPending(dpy)) {
			struct hotkey *h;
			XNextEvent(dpy, &ev);
			if (ev.type != KeyPress)
				continue;
			for (h = hotkeys; h != NULL && n < 8; h = h->next)
				if (h->code == ev.xkey.keycode && h->mask == (ev.xkey.state & (ShiftMask | ControlMask | Mod1Mask | Mod4Mask)))
					hit[n++] = *h;
		}
		pthread_mutex_unlock(&display_lock);
		for (i = 0; i < n; i++)
			PostMessageA(hit[i].hwnd, WM_HOTKEY, (uintptr_t)hit[i].id, (intptr_t)((hit[i].vk << 16) | hit[i].mods));
	}
	return NULL;
}

int RegisterHotKey(void *hwnd, int id, uint32_t fsModifiers, uint32_t vk)
{
	Display *dpy = w32stub_display();
	struct hotkey *h;
	KeySym sym = vk_keysym((int)vk);
	unsigned int mask = mods_mask((int)fsModifiers);
	KeyCode code;
	pthread_t thread;
	if (dpy == NULL) {
		SetLastError(ERROR_HOTKEY_ALREADY_REGISTERED);
		return 0;
	}
	pthread_mutex_lock(&display_lock);
	code = sym == NoSymbol ? 0 : XKeysymToKeycode(dpy, sym);
	for (h = hotkeys; h != NULL; h = h->next)
		if (h->vk == (int)vk && h->mask == mask)
			break;
	if (h != NULL || (code != 0 && !grab(dpy, code, mask, 1))) {
		pthread_mutex_unlock(&display_lock);
		SetLastError(ERROR_HOTKEY_ALREADY_REGISTERED);
		return 0;
	}
	h = calloc(1, sizeof *h);
	h->hwnd = hwnd;
	h->id = id;
	h->mods = (int)(fsModifiers & 0xF);
	h->vk = (int)vk;
	h->code = code;
	h->mask = mask;
	h->next = hotkeys;
	hotkeys = h;
	if (!hotkey_thread_started && pthread_create(&thread, NULL, hotkey_loop, dpy) == 0) {
		pthread_detach(thread);
		hotkey_thread_started = 1;
	}
	pthread_mutex_unlock(&display_lock);
	return 1;
}

int UnregisterHotKey(void *hwnd, int id)
{
	Display *dpy = w32stub_display();
	struct hotkey **p, *h;
	pthread_mutex_lock(&display_lock);
	for (p = &hotkeys; *p != NULL; p = &(*p)->next)
		if ((*p)->hwnd == hwnd && (*p)->id == id)
			break;
	h = *p;
	if (h == NULL) {
		pthread_mutex_unlock(&display_lock);
		SetLastError(ERROR_HOTKEY_NOT_REGISTERED);
		return 0;
	}
	*p = h->next;
	if (h->code != 0 && dpy != NULL)
		grab(dpy, h->code, h->mask, 0);
	pthread_mutex_unlock(&display_lock);
	free(h);
	return 1;
}

/*
 * FindWindowA and SendMessageA.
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

/*
 * Monitors: there is one monitor, the X screen. Its work area is the root window's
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

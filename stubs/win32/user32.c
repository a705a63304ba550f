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

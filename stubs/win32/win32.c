/*
 * Stand-in for the Windows API calls (user32, gdi32, wininet) that the program makes at run time,
 * done on this machine: windows and pixels on the X display, the connection state from the
 * network interfaces. The assemblies that import these names map them here with dllmaps
 * (<assembly>.dll.config / .exe.config).
 */
#include <X11/Xlib.h>
#include <X11/Xutil.h>
#include <ifaddrs.h>
#include <net/if.h>
#include <netinet/in.h>
#include <pthread.h>
#include <stdint.h>
#include <string.h>

typedef struct { int32_t x, y; } POINT;

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static Display *display;

/* The X display of $DISPLAY, opened once; callers hold the lock. */
static Display *open_display(void)
{
	if (display == NULL)
		display = XOpenDisplay(NULL);
	return display;
}

static Window find_named(Display *d, Window w, const char *name)
{
	char *title = NULL;
	if (XFetchName(d, w, &title) && title != NULL) {
		int same = strcmp(title, name) == 0;
		XFree(title);
		if (same)
			return w;
	}
	Window root, parent, *children = NULL, found = 0;
	unsigned int n = 0;
	if (XQueryTree(d, w, &root, &parent, &children, &n)) {
		for (unsigned int i = 0; i < n && found == 0; i++)
			found = find_named(d, children[i], name);
		if (children != NULL)
			XFree(children);
	}
	return found;
}

/* user32: the first window on the display whose title is appWindowName (the class is not kept) */
uint32_t FindWindowA(const char *appClass, const char *appWindowName)
{
	uint32_t found = 0;
	(void)appClass;
	if (appWindowName == NULL)
		return 0;
	pthread_mutex_lock(&lock);
	Display *d = open_display();
	if (d != NULL) {
		Window root = DefaultRootWindow(d), parent, *children = NULL;
		unsigned int n = 0;
		/* top-level windows and, under a window manager, the windows it frames */
		if (XQueryTree(d, root, &root, &parent, &children, &n)) {
			for (unsigned int i = 0; i < n && found == 0; i++)
				found = (uint32_t)find_named(d, children[i], appWindowName);
			if (children != NULL)
				XFree(children);
		}
	}
	pthread_mutex_unlock(&lock);
	return found;
}

/* user32: a device context of a window; the window of handle 0 is the whole screen */
void *GetWindowDC(void *hwnd)
{
	void *dc = NULL;
	pthread_mutex_lock(&lock);
	Display *d = open_display();
	if (d != NULL)
		dc = hwnd != NULL ? hwnd : (void *)(uintptr_t)DefaultRootWindow(d);
	pthread_mutex_unlock(&lock);
	return dc;
}

int32_t ReleaseDC(void *hwnd, void *hdc)
{
	(void)hwnd;
	(void)hdc;
	return 1;
}

/* user32: the pointer's place on the screen */
int32_t GetCursorPos(POINT *pt)
{
	int32_t ok = 0;
	pthread_mutex_lock(&lock);
	Display *d = open_display();
	if (d != NULL) {
		Window root, child;
		int rx, ry, wx, wy;
		unsigned int mask;
		ok = XQueryPointer(d, DefaultRootWindow(d), &root, &child, &rx, &ry, &wx, &wy, &mask) ? 1 : 0;
		pt->x = rx;
		pt->y = ry;
	}
	pthread_mutex_unlock(&lock);
	return ok;
}

/* gdi32: the colour of one pixel as a COLORREF (0x00BBGGRR), CLR_INVALID off the screen */
uint32_t GetPixel(void *hdc, int32_t x, int32_t y)
{
	uint32_t colorref = 0xFFFFFFFF;
	pthread_mutex_lock(&lock);
	Display *d = open_display();
	if (d != NULL && hdc != NULL && x >= 0 && y >= 0 && x < DisplayWidth(d, DefaultScreen(d)) && y < DisplayHeight(d, DefaultScreen(d))) {
		XImage *image = XGetImage(d, (Window)(uintptr_t)hdc, x, y, 1, 1, AllPlanes, ZPixmap);
		if (image != NULL) {
			XColor color;
			color.pixel = XGetPixel(image, 0, 0);
			XQueryColor(d, DefaultColormap(d, DefaultScreen(d)), &color);
			colorref = (uint32_t)(color.red >> 8) | (uint32_t)(color.green >> 8) << 8 | (uint32_t)(color.blue >> 8) << 16;
			XDestroyImage(image);
		}
	}
	pthread_mutex_unlock(&lock);
	return colorref;
}

/*
 * user32: the forms hand a drag of their window to the window manager (WM_NCLBUTTONDOWN on the
 * caption). There is no window manager here to take it, so these do nothing.
 */
int32_t ReleaseCapture(void)
{
	return 1;
}

intptr_t SendMessage(void *hwnd, int32_t msg, intptr_t wparam, intptr_t lparam)
{
	(void)hwnd;
	(void)msg;
	(void)wparam;
	(void)lparam;
	return 0;
}

/* wininet: connected when an interface other than loopback is up with an address */
#define INTERNET_CONNECTION_LAN 0x02
#define INTERNET_CONNECTION_OFFLINE 0x20

int32_t InternetGetConnectedState(int32_t *flags, int32_t reserved)
{
	struct ifaddrs *all, *a;
	int32_t connected = 0;
	(void)reserved;
	if (getifaddrs(&all) == 0) {
		for (a = all; a != NULL; a = a->ifa_next)
			if (a->ifa_addr != NULL && (a->ifa_addr->sa_family == AF_INET || a->ifa_addr->sa_family == AF_INET6)
			    && (a->ifa_flags & IFF_UP) && (a->ifa_flags & IFF_RUNNING) && !(a->ifa_flags & IFF_LOOPBACK))
				connected = 1;
		freeifaddrs(all);
	}
	if (flags != NULL)
		*flags = connected ? INTERNET_CONNECTION_LAN : INTERNET_CONNECTION_OFFLINE;
	return connected;
}

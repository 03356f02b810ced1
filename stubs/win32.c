/* Stand-in for the user32 and kernel32 calls of Program.cs that run here (Mono on Linux): the top-level
   windows of the X display (Xlib, owner process from the X-Resource extension), standard handles as file descriptors. */
#include <X11/Xlib.h>
#include <X11/Xatom.h>
#include <X11/extensions/XRes.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

typedef int (*WindowEnum)(Window h, void *p);
static Display *display;
static Display *open_display(void) { if (!display) display = XOpenDisplay(NULL); return display; }

int EnumWindows(WindowEnum cb, void *p) {
  Window root, parent, *children = NULL; unsigned n = 0, i;
  if (!open_display() || !XQueryTree(display, DefaultRootWindow(display), &root, &parent, &children, &n)) return 0;
  for (i = 0; i < n && cb(children[i], p); i++) ;
  if (children) XFree(children);
  return 1;
}

int IsWindowVisible(Window h) {
  XWindowAttributes a;
  return open_display() && XGetWindowAttributes(display, h, &a) && a.map_state == IsViewable;
}

int GetWindowText(Window h, unsigned short *text, int count) {
  Atom type; int format, n = 0; unsigned long length, after; unsigned char *name = NULL, *s;
  if (count <= 0 || !open_display()) return 0;
  if (XGetWindowProperty(display, h, XInternAtom(display, "_NET_WM_NAME", False), 0, 4096, False,
        XInternAtom(display, "UTF8_STRING", False), &type, &format, &length, &after, &name) == Success && name && length) {
    for (s = name; *s && n < count - 2; n++) {
      unsigned c = *s++;
      if (c >= 0xF0) { c = ((c & 7) << 18 | (s[0] & 63) << 12 | (s[1] & 63) << 6 | (s[2] & 63)) - 0x10000; s += 3; text[n++] = 0xD800 | c >> 10; c = 0xDC00 | (c & 1023); }
      else if (c >= 0xE0) { c = (c & 15) << 12 | (s[0] & 63) << 6 | (s[1] & 63); s += 2; }
      else if (c >= 0xC0) { c = (c & 31) << 6 | (*s++ & 63); }
      text[n] = c;
    }
  } else {
    if (name) XFree(name);
    name = NULL;
    if (XFetchName(display, h, (char **)&name) && name)
      for (s = name; *s && n < count - 1; ) text[n++] = *s++;
  }
  if (name) XFree(name);
  text[n] = 0;
  return n;
}

unsigned GetWindowThreadProcessId(Window h, unsigned *pid) {
  XResClientIdSpec spec = { h, XRES_CLIENT_ID_PID_MASK };
  XResClientIdValue *values = NULL; long n = 0, i;
  *pid = 0;
  if (open_display() && XResQueryClientIds(display, 1, &spec, &n, &values) == Success) {
    for (i = 0; i < n; i++) if (XResGetClientPid(&values[i]) > 0) *pid = XResGetClientPid(&values[i]);
    XResClientIdsDestroy(n, values);
  }
  return *pid;
}

long GetStdHandle(int n) { return -10 - n; }

int WriteFile(long h, const char *data, int count, int *written, void *overlapped) {
  int done = 0, w;
  while (done < count && (w = write((int)h, data + done, count - done)) > 0) done += w;
  *written = done;
  return done == count;
}

/*
 * Stand-in for the two user32.dll calls DravonixGridLookUpEdit makes (GetCursorPos and
 * GetKeyState), on X11's XQueryPointer. Mono maps user32.dll to this library through
 * PluginInterface.dll.config.
 */
#include <X11/Xlib.h>

typedef struct { int x; int y; } POINT;

static Display *display;

static int query_pointer(int *x, int *y, unsigned int *mask)
{
    Window root, child;
    int win_x, win_y;
    if (display == 0)
    {
        display = XOpenDisplay(0);
        if (display == 0)
            return 0;
    }
    return XQueryPointer(display, DefaultRootWindow(display), &root, &child, x, y, &win_x, &win_y, mask);
}

/* The pointer's position on the screen. */
int GetCursorPos(POINT *point)
{
    unsigned int mask;
    return query_pointer(&point->x, &point->y, &mask);
}

/* The state of a mouse button key (1 left, 2 right, 4 middle): the high bit while it is down. */
short GetKeyState(unsigned short key)
{
    int x, y;
    unsigned int mask = 0, button;
    if (!query_pointer(&x, &y, &mask))
        return 0;
    button = key == 1 ? Button1Mask : key == 2 ? Button3Mask : key == 4 ? Button2Mask : 0;
    return (mask & button) ? (short)0x8000 : 0;
}

// Stand-in for Windows' user32.dll, so that InfoPanel runs under Mono on Linux (X11). It holds only
// the six functions that InfoPanel calls. Mono looks for user32.dll as libuser32.so beside the
// assembly that calls it. A window handle is a Mono X11 window: a form's Handle is its X client
// window, and the form's frame is that window's X parent.
#include <stdint.h>
#include <stdlib.h>
#include <pthread.h>
#include <X11/Xlib.h>

// One Display connection of its own, used by one caller at a time.
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static Display *display;

// The values set by SetWindowLong, one entry per window and index.
struct window_long
{
    intptr_t hwnd;
    int index;
    uint32_t value;
    struct window_long *next;
};
static struct window_long *window_longs;

// Opens the connection on first use. The caller holds the lock.
static Display *x_display(void)
{
    if (!display) display = XOpenDisplay(NULL);
    return display;
}

// The X parent of a window, 0 when it has none. The caller holds the lock.
static Window x_parent(Window window)
{
    Window root, parent = 0, *children = NULL;
    unsigned int count;
    if (!XQueryTree(x_display(), window, &root, &parent, &children, &count)) return 0;
    if (children) XFree(children);
    return parent;
}

// The same number for the same name in the whole process: an X atom of the name, above 0xC000.
uint32_t RegisterWindowMessage(const char *msg)
{
    pthread_mutex_lock(&lock);
    uint32_t number = 0xC000 + (uint32_t)XInternAtom(x_display(), msg, False);
    pthread_mutex_unlock(&lock);
    return number;
}

// Delivers the message as Mono's own PostMessage does: a ClientMessage of type
// _SWF_PostMessageAtom carrying hwnd, message, wParam and lParam, which Mono hands to the
// window's WndProc.
int PostMessage(intptr_t hWnd, uint32_t Msg, int wParam, int lParam)
{
    pthread_mutex_lock(&lock);
    Display *d = x_display();
    XEvent event = { 0 };
    event.xclient.type = ClientMessage;
    event.xclient.display = d;
    event.xclient.window = hWnd;
    event.xclient.message_type = XInternAtom(d, "_SWF_PostMessageAtom", False);
    event.xclient.format = 32;
    event.xclient.data.l[0] = hWnd;
    event.xclient.data.l[1] = Msg;
    event.xclient.data.l[2] = wParam;
    event.xclient.data.l[3] = lParam;
    Status sent = XSendEvent(d, hWnd, False, NoEventMask, &event);
    XFlush(d);
    pthread_mutex_unlock(&lock);
    return sent != 0;
}

uint32_t GetWindowLong(intptr_t hWnd, int nIndex)
{
    uint32_t value = 0;
    pthread_mutex_lock(&lock);
    for (struct window_long *entry = window_longs; entry; entry = entry->next)
        if (entry->hwnd == hWnd && entry->index == nIndex) value = entry->value;
    pthread_mutex_unlock(&lock);
    return value;
}

// Keeps the value for the window and index, and returns the one it replaces.
int32_t SetWindowLong(intptr_t hWnd, int nIndex, uint32_t dwNewLong)
{
    pthread_mutex_lock(&lock);
    struct window_long *entry = window_longs;
    while (entry && (entry->hwnd != hWnd || entry->index != nIndex)) entry = entry->next;
    if (!entry)
    {
        entry = calloc(1, sizeof *entry);
        entry->hwnd = hWnd;
        entry->index = nIndex;
        entry->next = window_longs;
        window_longs = entry;
    }
    uint32_t previous = entry->value;
    entry->value = dwNewLong;
    pthread_mutex_unlock(&lock);
    return (int32_t)previous;
}

// Makes the child's frame an X child of the parent window, and returns the frame's previous parent.
intptr_t SetParent(intptr_t hWndChild, intptr_t hWndNewParent)
{
    pthread_mutex_lock(&lock);
    Window frame = x_parent(hWndChild), previous = 0;
    if (frame)
    {
        previous = x_parent(frame);
        XReparentWindow(x_display(), frame, hWndNewParent, 0, 0);
        XFlush(x_display());
    }
    pthread_mutex_unlock(&lock);
    return previous;
}

// Moves and sizes the window's frame within its parent; SWP_SHOWWINDOW (0x40) also maps it.
int SetWindowPos(intptr_t hWnd, intptr_t hWndInsertAfter, int X, int Y, int cx, int cy, uint32_t uFlags)
{
    pthread_mutex_lock(&lock);
    Window frame = x_parent(hWnd);
    if (frame)
    {
        XMoveResizeWindow(x_display(), frame, X, Y, cx, cy);
        if (uFlags & 0x40) XMapWindow(x_display(), frame);
        XFlush(x_display());
    }
    pthread_mutex_unlock(&lock);
    return frame != 0;
}

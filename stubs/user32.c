/* Stand-in for the user32 keyboard hook on X11 (these machines have no Windows).
 * Built into libuser32.so; Mono loads it for DllImport("user32.dll") when this folder is on
 * LD_LIBRARY_PATH. It exports only the functions that src/KeyboardHook.cs imports:
 * SetWindowsHookExW grabs the Print key (with and without Shift) on the root window and calls
 * the hook procedure from a thread of its own, as a low-level keyboard hook would be called. */
#include <X11/Xlib.h>
#include <X11/keysym.h>
#include <pthread.h>
#include <stdint.h>
#include <sys/select.h>

typedef intptr_t (*HookProc)(int nCode, intptr_t wParam, intptr_t lParam);
typedef struct { uint32_t vkCode, scanCode, flags, time; uintptr_t extra; } KBDLLHOOKSTRUCT;

static Display *dpy;
static HookProc proc;
static volatile int running, shiftDown, grabFailed;
static pthread_t thread;
static KeyCode printCode;

static int on_error(Display *d, XErrorEvent *e) { (void)d; if (e->error_code == BadAccess) grabFailed = 1; return 0; }

static void *pump(void *arg)
{
    (void)arg;
    int fd = ConnectionNumber(dpy);
    while (running) {
        while (running && XPending(dpy)) {
            XEvent ev;
            XNextEvent(dpy, &ev);
            if ((ev.type != KeyPress && ev.type != KeyRelease) || ev.xkey.keycode != printCode) continue;
            shiftDown = (ev.xkey.state & ShiftMask) != 0;
            KBDLLHOOKSTRUCT k = { 0x2C, ev.xkey.keycode, ev.type == KeyRelease ? 0x80 : 0, (uint32_t)ev.xkey.time, 0 };
            proc(0, ev.type == KeyPress ? 0x100 : 0x101, (intptr_t)&k);
        }
        fd_set fds; FD_ZERO(&fds); FD_SET(fd, &fds);
        struct timeval tv = { 0, 100000 };
        select(fd + 1, &fds, 0, 0, &tv);
    }
    return 0;
}

intptr_t SetWindowsHookExW(int idHook, HookProc fn, intptr_t hMod, uint32_t threadId)
{
    (void)hMod; (void)threadId;
    if (idHook != 13 || running || !(dpy = XOpenDisplay(0))) return 0;
    printCode = XKeysymToKeycode(dpy, XK_Print);
    Window root = DefaultRootWindow(dpy);
    grabFailed = 0;
    XSync(dpy, False);
    int (*old)(Display *, XErrorEvent *) = XSetErrorHandler(on_error);
    XGrabKey(dpy, printCode, 0, root, True, GrabModeAsync, GrabModeAsync);
    XGrabKey(dpy, printCode, ShiftMask, root, True, GrabModeAsync, GrabModeAsync);
    XSync(dpy, False);
    XSetErrorHandler(old);
    /* Another program already listens to the key: no hook, as Windows would refuse. */
    if (grabFailed || !printCode) { XCloseDisplay(dpy); dpy = 0; return 0; }
    proc = fn;
    running = 1;
    if (pthread_create(&thread, 0, pump, 0)) { running = 0; XCloseDisplay(dpy); dpy = 0; return 0; }
    return 1;
}

int UnhookWindowsHookEx(intptr_t hhk)
{
    if (hhk != 1 || !running) return 0;
    running = 0;
    pthread_join(thread, 0);
    XCloseDisplay(dpy);
    dpy = 0;
    return 1;
}

intptr_t CallNextHookEx(intptr_t hhk, int nCode, intptr_t wParam, intptr_t lParam)
{
    (void)hhk; (void)nCode; (void)wParam; (void)lParam;
    return 0;
}

short GetAsyncKeyState(int vKey)
{
    return (vKey == 0x10 && shiftDown) ? (short)0x8000 : 0;
}

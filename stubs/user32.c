/* Stand-in for Windows' user32.dll: the window classes, windows and posted messages that
   PalNet's event notifier uses, kept in small tables. DispatchMessageA calls the window's
   procedure; PostMessageA is how the pen driver's stand-in (pal.c) reaches the notifier.
   User32Stub_WindowCount is for tests: how many windows exist. */
#include <stdint.h>
#include <string.h>

typedef int (*WNDPROC)(void *window, uint32_t message, uint32_t wParam, int32_t lParam);

typedef struct {
    uint32_t style;
    WNDPROC lpfnWndProc;
    int32_t cbClsExtra, cbWndExtra;
    void *hInstance, *hIcon, *hCursor, *hbrBackground;
    const char *lpszMenuName, *lpszClassName;
} WNDCLASSA;

typedef struct {
    void *hwnd;
    uint32_t message, wParam;
    int32_t lParam;
    uint32_t time;
    int32_t x, y;
} MSG;

#define MAX_CLASSES 16
#define MAX_WINDOWS 64
#define MAX_MESSAGES 1024

static struct { WNDCLASSA wc; char name[64]; } classes[MAX_CLASSES];
static int class_count;
static WNDPROC windows[MAX_WINDOWS]; /* window n is windows[n - 1], NULL once destroyed */
static MSG queue[MAX_MESSAGES];
static int queued;

static int find_class(void *instance, const char *name)
{
    for (int i = 0; i < class_count; i++)
        if (classes[i].wc.hInstance == instance && strcmp(classes[i].name, name) == 0)
            return i;
    return -1;
}

static WNDPROC window_proc(void *window)
{
    uintptr_t n = (uintptr_t)window;
    return n >= 1 && n <= MAX_WINDOWS ? windows[n - 1] : NULL;
}

unsigned short RegisterClassA(const WNDCLASSA *wc)
{
    if (class_count == MAX_CLASSES || strlen(wc->lpszClassName) >= sizeof classes[0].name
        || find_class(wc->hInstance, wc->lpszClassName) >= 0)
        return 0;
    classes[class_count].wc = *wc;
    strcpy(classes[class_count].name, wc->lpszClassName);
    classes[class_count].wc.lpszClassName = classes[class_count].name;
    return (unsigned short)++class_count;
}

int GetClassInfoA(void *instance, const char *name, WNDCLASSA *wc)
{
    int i = find_class(instance, name);
    if (i < 0)
        return 0;
    *wc = classes[i].wc;
    return 1;
}

void *CreateWindowExA(uint32_t exStyle, const char *className, const char *windowName, uint32_t style,
                      int x, int y, int width, int height, void *parent, void *menu, void *instance, void *param)
{
    int i = find_class(instance, className);
    if (i < 0)
        return NULL;
    for (int n = 0; n < MAX_WINDOWS; n++)
        if (!windows[n]) {
            windows[n] = classes[i].wc.lpfnWndProc;
            return (void *)(uintptr_t)(n + 1);
        }
    return NULL;
}

int DestroyWindow(void *window)
{
    if (!window_proc(window))
        return 0;
    windows[(uintptr_t)window - 1] = NULL;
    int kept = 0;
    for (int i = 0; i < queued; i++)
        if (queue[i].hwnd != window)
            queue[kept++] = queue[i];
    queued = kept;
    return 1;
}

int PostMessageA(void *window, uint32_t message, uint32_t wParam, int32_t lParam)
{
    if (!window_proc(window) || queued == MAX_MESSAGES)
        return 0;
    queue[queued++] = (MSG){ window, message, wParam, lParam, 0, 0, 0 };
    return 1;
}

int PeekMessageA(MSG *msg, void *window, uint32_t filterMin, uint32_t filterMax, uint32_t remove)
{
    for (int i = 0; i < queued; i++) {
        if ((window && queue[i].hwnd != window)
            || ((filterMin || filterMax) && (queue[i].message < filterMin || queue[i].message > filterMax)))
            continue;
        *msg = queue[i];
        if (remove & 1) /* PM_REMOVE */
            memmove(&queue[i], &queue[i + 1], (queued-- - i - 1) * sizeof queue[0]);
        return 1;
    }
    return 0;
}

int DispatchMessageA(const MSG *msg)
{
    WNDPROC proc = window_proc(msg->hwnd);
    return proc ? proc(msg->hwnd, msg->message, msg->wParam, msg->lParam) : 0;
}

int DefWindowProcA(void *window, uint32_t message, uint32_t wParam, int32_t lParam)
{
    return 0;
}

int User32Stub_WindowCount(void)
{
    int count = 0;
    for (int n = 0; n < MAX_WINDOWS; n++)
        count += windows[n] != NULL;
    return count;
}

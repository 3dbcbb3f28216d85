/* Stand-in for the pen and its driver library (pal.dll): the PAL_* functions that PalNet
   calls. The pens present when a manager is populated come from the PAL_PENS setting, a list of
   name:id pairs ("alpha:1001,beta:1002"). Each pen that arrives or goes away is posted, as a PAL
   event handle, to every window registered for notifications (PostMessageA of user32.c). The
   PalStub_* calls are for tests: plug and unplug a pen, read what a pen was sent, count the
   handles still open. Handles are small numbers, never reused. */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

int PostMessageA(void *window, uint32_t message, uint32_t wParam, int32_t lParam);

enum { PAL_OK, PAL_ERROR_INVALID_HANDLE, PAL_ERROR_PEN_GONE, PAL_ERROR_NO_MORE_HANDLES };
enum { PAL_NOTIFY_PEN_ARRIVAL = 1, PAL_NOTIFY_PEN_REMOVAL = 2 };
enum { CLOSED, MANAGER, PEN, ID, NOTIFICATION, EVENT };

typedef struct { uint32_t notif, wparam, lparam; } PAL_EVENT;

#define MAX_PENS 16
#define MAX_HANDLES 4096

static struct pen { char name[32]; uint64_t id; int present; uint16_t auto_power_off_delay; } pens[MAX_PENS];
static int pen_count;

static struct handle {
    int kind;
    int pen;        /* PEN: the pen, -1 once it went away */
    uint64_t id;    /* ID: the pen's id */
    int owner;      /* PEN, EVENT: the notification it came through; NOTIFICATION: its manager */
    void *window;   /* NOTIFICATION: where to post, which message, with which context */
    uint32_t message;
    void *context;
    PAL_EVENT event;
} handles[MAX_HANDLES + 1]; /* handle n is handles[n]; 0 is none */
static int handle_count;

static int open_handle(struct handle h, void **out)
{
    if (handle_count == MAX_HANDLES)
        return PAL_ERROR_NO_MORE_HANDLES;
    handles[++handle_count] = h;
    *out = (void *)(uintptr_t)handle_count;
    return PAL_OK;
}

static struct handle *get(void *handle, int kind)
{
    uintptr_t n = (uintptr_t)handle;
    return n >= 1 && n <= (uintptr_t)handle_count && handles[n].kind != CLOSED
        && (!kind || handles[n].kind == kind) ? &handles[n] : NULL;
}

static struct handle *attached_pen(void *handle)
{
    struct handle *h = get(handle, PEN);
    return h && h->pen >= 0 ? h : NULL;
}

static void post(int notification, uint32_t notif, void *pen)
{
    void *event;
    struct handle *n = &handles[notification];
    if (open_handle((struct handle){ EVENT, .owner = notification, .event = { notif, (uint32_t)(uintptr_t)pen, 0 } }, &event) == PAL_OK)
        PostMessageA(n->window, n->message, (uint32_t)(uintptr_t)n->context, (int32_t)(uintptr_t)event);
}

/* A new handle on the pen for each notification of the manager (or of every manager, 0). */
static void arrive(int pen, int manager)
{
    void *handle;
    for (int n = 1; n <= handle_count; n++)
        if (handles[n].kind == NOTIFICATION && (!manager || handles[n].owner == manager)
            && open_handle((struct handle){ PEN, .pen = pen, .owner = n }, &handle) == PAL_OK)
            post(n, PAL_NOTIFY_PEN_ARRIVAL, handle);
}

static int find_pen(const char *name)
{
    for (int p = 0; p < pen_count; p++)
        if (strcmp(pens[p].name, name) == 0)
            return p;
    return -1;
}

static int add_pen(const char *name, uint64_t id)
{
    if (pen_count == MAX_PENS || strlen(name) >= sizeof pens[0].name)
        return -1;
    memset(&pens[pen_count], 0, sizeof pens[0]);
    strcpy(pens[pen_count].name, name);
    pens[pen_count].id = id;
    return pen_count++;
}

int PAL_Manager(uint16_t type, void **manager)
{
    return open_handle((struct handle){ MANAGER }, manager);
}

int PAL_RegisterNotification(void *handle, void *window, uint32_t message, void *context, void **notification)
{
    if (!get(handle, MANAGER))
        return PAL_ERROR_INVALID_HANDLE;
    return open_handle((struct handle){ NOTIFICATION, .owner = (int)(uintptr_t)handle, .window = window,
                                        .message = message, .context = context }, notification);
}

/* The pens present are those that PAL_PENS names. */
int PAL_ManagerPopulate(void *manager)
{
    char list[512], *pair, *rest;
    if (!get(manager, MANAGER))
        return PAL_ERROR_INVALID_HANDLE;
    for (int n = 1; n <= handle_count; n++)
        if (handles[n].kind == PEN)
            handles[n].pen = -1;
    pen_count = 0;
    snprintf(list, sizeof list, "%s", getenv("PAL_PENS") ? getenv("PAL_PENS") : "");
    for (pair = strtok_r(list, ",", &rest); pair; pair = strtok_r(NULL, ",", &rest)) {
        char *colon = strchr(pair, ':');
        if (colon)
            *colon = 0;
        int p = add_pen(pair, colon ? strtoull(colon + 1, NULL, 0) : 0);
        if (p >= 0) {
            pens[p].present = 1;
            arrive(p, (int)(uintptr_t)manager);
        }
    }
    return PAL_OK;
}

int PAL_PenId(void *pen, void **id)
{
    struct handle *h = attached_pen(pen);
    return h ? open_handle((struct handle){ ID, .id = pens[h->pen].id }, id) : PAL_ERROR_PEN_GONE;
}

/* 0 when both name the same pen. */
int PAL_IdCompare(void *first, void *second)
{
    struct handle *a = get(first, ID), *b = get(second, ID);
    if (!a || !b)
        return -1;
    return a->id < b->id ? -1 : a->id > b->id;
}

int PAL_DuplicateHandle(void *handle, void **duplicate)
{
    struct handle *h = get(handle, 0);
    return h ? open_handle(*h, duplicate) : PAL_ERROR_INVALID_HANDLE;
}

/* Closing a notification drops the events it has not delivered. */
int PAL_CloseHandle(void *handle)
{
    struct handle *h = get(handle, 0);
    if (!h)
        return PAL_ERROR_INVALID_HANDLE;
    if (h->kind == NOTIFICATION)
        for (int n = 1; n <= handle_count; n++)
            if (handles[n].kind == EVENT && handles[n].owner == (int)(uintptr_t)handle)
                handles[n].kind = CLOSED;
    h->kind = CLOSED;
    return PAL_OK;
}

int PAL_EventPtr(void *event, PAL_EVENT **data)
{
    struct handle *h = get(event, EVENT);
    if (!h)
        return PAL_ERROR_INVALID_HANDLE;
    *data = &h->event;
    return PAL_OK;
}

int PAL_PenSetAutoPowerOffDelay(void *pen, uint16_t delay)
{
    struct handle *h = attached_pen(pen);
    if (!h)
        return PAL_ERROR_PEN_GONE;
    pens[h->pen].auto_power_off_delay = delay;
    fprintf(stderr, "pal stand-in: pen %s: auto power off delay %u\n", pens[h->pen].name, delay);
    return PAL_OK;
}

int PAL_PenClose(void *pen)
{
    return attached_pen(pen) ? PAL_OK : PAL_ERROR_PEN_GONE;
}

/* Plugs in the pen of that name, or a new pen with that name and id. */
int PalStub_Plug(const char *name, uint64_t id)
{
    int p = find_pen(name);
    if (p < 0)
        p = add_pen(name, id);
    if (p < 0 || pens[p].present)
        return 0;
    pens[p].present = 1;
    arrive(p, 0);
    return 1;
}

int PalStub_Unplug(const char *name)
{
    int p = find_pen(name);
    if (p < 0 || !pens[p].present)
        return 0;
    pens[p].present = 0;
    for (int n = 1; n <= handle_count; n++)
        if (handles[n].kind == PEN && handles[n].pen == p) {
            post(handles[n].owner, PAL_NOTIFY_PEN_REMOVAL, (void *)(uintptr_t)n);
            handles[n].pen = -1;
        }
    return 1;
}

int PalStub_AutoPowerOffDelay(const char *name)
{
    int p = find_pen(name);
    return p < 0 ? -1 : pens[p].auto_power_off_delay;
}

int PalStub_OpenHandles(void)
{
    int count = 0;
    for (int n = 1; n <= handle_count; n++)
        count += handles[n].kind != CLOSED;
    return count;
}

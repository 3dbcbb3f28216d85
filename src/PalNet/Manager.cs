/*
 * Keeps a list of pens for a PAL manager and updates it from driver notifications that arrive as
 * window messages. ManagerConstruct opens the manager handle, builds an empty pen list, registers
 * the notifier window with the manager pointer as context, and then populates. Each posted event
 * goes through NotifierWindowProc to ManagerOnEvent, which adds a pen, reopens a known one or
 * flags one closed. Pens stay in the list until ManagerDelete, so the lookups filter on the open
 * flag.
 */
using System;
using System.Runtime.InteropServices;

// The pen manager (LManager), its pens (LPen) and the notifier window that the driver's
// notifications reach it through. Layouts are in Types.cs.
unsafe partial class Module {
    // The message the driver posts to the notifier's window: wParam is the manager registered
    // as context, lParam a PAL event handle whose _PAL_EVENT says what happened.
    public const uint NotifierMessage = 0x8001;
    /// <summary>
    /// These are the values of _PAL_EVENT.notif that ManagerOnEvent acts on; any other notification
    /// changes nothing.
    /// </summary>
    public const uint PalNotifyPenArrival = 1;
    public const uint PalNotifyPenRemoval = 2;

    public static HINSTANCE__* DllInstance;

    /// <summary>
    /// The delegate is held in a static field so it stays reachable while its function pointer is
    /// the window class's procedure; a collected delegate would leave the class calling freed code.
    /// </summary>
    private static readonly WNDPROC NotifierProc = NotifierWindowProc;
    /// <summary>
    /// This is an ANSI copy in unmanaged memory, because GetClassInfoA and RegisterClassA take a
    /// char pointer.
    /// </summary>
    private static readonly sbyte* NotifierClassName = (sbyte*)Marshal.StringToHGlobalAnsi("PalEventNotifier").ToPointer();

    // What the Windows loader did for the mixed assembly: DllMain on attach.
    static Module()
    {
        DllMain(Marshal.GetHINSTANCE(typeof(Module).Module).ToPointer(), 1, null);
    }

    public static sbyte* NotifierRegisterClass(HINSTANCE__* instance)
    {
        tagWNDCLASSA wc = default(tagWNDCLASSA);
        // GetClassInfoA returns zero when the class is not yet registered for instance, so any
        // later caller reuses the existing registration.
        if (GetClassInfoA(instance, NotifierClassName, &wc) == 0) {
            wc.lpfnWndProc = Marshal.GetFunctionPointerForDelegate(NotifierProc);
            wc.hInstance = instance;
            wc.lpszClassName = NotifierClassName;
            RegisterClassA(&wc);
        }
        return NotifierClassName;
    }

    public static int NotifierWindowProc(HWND__* window, uint message, uint wParam, int lParam)
    {
        if (message != NotifierMessage)
            return DefWindowProcA(window, message, wParam, lParam);
        _PAL_EVENT* evt = EventPtr(lParam);
        ManagerOnEvent((LManager*)wParam, evt->notif, evt->wparam, evt->lparam);
        // evt was obtained through this handle, so the handle is closed only after ManagerOnEvent
        // has read the event's fields.
        PAL_CloseHandle((void*)lParam);
        return 0;
    }

    public static LManager* ManagerConstruct(LManager* h, pal.CEventNotifier* notifier)
    {
        // Both vtable words, at +0 and +8, are cleared first. The manager handle then goes to +4,
        // and the notification handle goes to +12, the handle slot of the CHandle at +8 that
        // ManagerDelete closes.
        void* handle = null;
        void* notification = null;
        *(int*)h = 0;
        *(int*)((nint)h + 8) = 0;
        uint error = (uint)PAL_Manager(0, &handle);
        if (error != 0)
            ManagerOnError(h, error);
        *(int*)((nint)h + 4) = (int)handle;
        PenVectorConstruct((std.PenVector*)((nint)h + 16));
        // h is the context that comes back as wParam. The pen list already exists at this point,
        // and populating waits until h is fully set up.
        error = (uint)PAL_RegisterNotification(handle, (HWND__*)*(int*)notifier, NotifierMessage, h, &notification);
        if (error != 0)
            ManagerOnError(h, error);
        *(int*)((nint)h + 12) = (int)notification;
        error = (uint)PAL_ManagerPopulate(handle);
        if (error != 0)
            ManagerOnError(h, error);
        return h;
    }

    public static void ManagerDelete(LManager* h)
    {
        std.PenVector* pens = (std.PenVector*)((nint)h + 16);
        std.PenIterator it, end;
        // Disconnected pens are still in the list, so they are closed and freed here too.
        for (PenVectorBegin(pens, &it), PenVectorEnd(pens, &end); PenIteratorNotEqual(&it, &end); PenIteratorIncrement(&it)) {
            LPen* pen = (LPen*)*(int*)PenIteratorDeref(&it);
            uint error = (uint)PAL_PenClose(HandleValue((pal.CHandle*)pen));
            if (error != 0)
                PenOnError(pen, error);
            IdDestruct(PenGetId((pal.CPen*)pen));
            HandleClose((pal.CHandle*)pen);
            delete(pen);
        }
        PenVectorDestruct(pens);
        HandleClose((pal.CHandle*)((nint)h + 8));
        HandleClose((pal.CHandle*)h);
        delete(h);
    }

    // The manager's pen whose handle is pen, or, when id is given, whose id is the same.
    public static LPen* ManagerFindPen(LManager* h, uint pen, void* id)
    {
        std.PenVector* pens = (std.PenVector*)((nint)h + 16);
        std.PenIterator it, end;
        for (PenVectorBegin(pens, &it), PenVectorEnd(pens, &end); PenIteratorNotEqual(&it, &end); PenIteratorIncrement(&it)) {
            LPen* known = (LPen*)*(int*)PenIteratorDeref(&it);
            // Without an id, a pen matches on its handle at +4, since a removal carries only the
            // handle. With an id, PAL_IdCompare returning 0 means it is the same pen; this is how
            // an arrival spots a pen seen before. The first match wins.
            if (id == null ? (uint)*(int*)((nint)known + 4) == pen : 0 == PAL_IdCompare(HandleValue((pal.CHandle*)PenGetId((pal.CPen*)known)), id))
                return known;
        }
        return null;
    }

    public static void ManagerOnEvent(LManager* h, uint evt, uint param1, uint param2)
    {
        if (evt == PalNotifyPenArrival) {
            void* id = null;
            uint error = (uint)PAL_PenId((void*)param1, &id);
            if (error != 0)
                ManagerOnError(h, error);
            LPen* pen = ManagerFindPen(h, 0, id);
            // A known id means a reconnect. The fresh id is closed because the pen keeps its own,
            // the old handle is closed, the new handle is stored, and the open flag at +52 is set
            // again.
            if (pen != null) {
                PAL_CloseHandle(id);
                HandleClose((pal.CHandle*)pen);
                *(int*)((nint)pen + 4) = (int)param1;
                *(int*)((nint)pen + 52) = 1;
                CALLBACK_onPenReconnect();
            } else {
                pen = (LPen*)@new((uint)sizeof(LPen));
                // sizeof(LPen) is 56, so this loop clears 14 words, vtable included, before the
                // handle, the id (stored in the handle slot of the pen's CId) and the open flag
                // are filled in.
                for (int offset = 0; offset < sizeof(LPen); offset += 4) {
                    *(int*)((nint)pen + offset) = 0;
                }
                *(int*)((nint)pen + 4) = (int)param1;
                *(int*)((nint)PenGetId((pal.CPen*)pen) + 4) = (int)id;
                *(int*)((nint)pen + 52) = 1;
                PenVectorPushBack((std.PenVector*)((nint)h + 16), &pen);
                CALLBACK_onNewPen();
            }
        } else if (evt == PalNotifyPenRemoval) {
            // Removal only clears the open flag, so a later arrival with the same id reconnects
            // the pen instead of adding a new one. An unknown handle is ignored.
            LPen* pen = ManagerFindPen(h, param1, null);
            if (pen != null) {
                *(int*)((nint)pen + 52) = 0;
                CALLBACK_onPenDisconnect();
            }
        }
    }

    public static void PenVectorPushBack(std.PenVector* h, LPen** val)
    {
        uint size = PenVectorSize(h);
        // The list grows to size * 2 + 1 slots, so sizes 0, 1 and 3 become 1, 3 and 7. The 4-byte
        // pointers are copied, the old storage is freed, and grown's buffer becomes h's own.
        if (size == PenVectorCapacity(h)) {
            std.PenVector grown;
            PenVectorAllocate(&grown, size * 2 + 1);
            int first = *(int*)((nint)(&grown) + 4);
            memmove((void*)first, (void*)*(int*)((nint)h + 4), size * 4u);
            PenVectorTidy(h);
            *(int*)((nint)h + 4) = first;
            *(int*)((nint)h + 8) = first + (int)(size * 4u);
            *(int*)((nint)h + 12) = *(int*)((nint)(&grown) + 12);
        }
        PenAllocatorConstructAt((std.PenAllocator*)h, (LPen**)*(int*)((nint)h + 8), val);
        *(int*)((nint)h + 8) += 4;
    }

    // How many of the manager's pens are open.
    public static uint ManagerOpenPenCount(LManager* h)
    {
        uint count = 0;
        std.PenVector* pens = (std.PenVector*)((nint)h + 16);
        std.PenConstIterator it, end;
        for (PenVectorBegin(pens, &it), PenVectorEnd(pens, &end); PenConstIteratorNotEqual(&it, &end); PenConstIteratorIncrement(&it)) {
            if (PenIsOpen((pal.CPen*)*(int*)PenConstIteratorDeref(&it)))
                count++;
        }
        return count;
    }

    // The manager's first open pen, or null.
    public static LPen* ManagerFirstOpenPen(LManager* h)
    {
        std.PenVector* pens = (std.PenVector*)((nint)h + 16);
        std.PenConstIterator it, end;
        // Pens are kept in arrival order. For example, with alpha then beta present and alpha
        // removed, beta is returned.
        for (PenVectorBegin(pens, &it), PenVectorEnd(pens, &end); PenConstIteratorNotEqual(&it, &end); PenConstIteratorIncrement(&it)) {
            LPen* pen = (LPen*)*(int*)PenConstIteratorDeref(&it);
            if (PenIsOpen((pal.CPen*)pen))
                return pen;
        }
        return null;
    }

    // pal::CPen::SetAutoPowerOffDelay
    public static void PenSetAutoPowerOffDelay(pal.CPen* h, ushort delay)
    {
        uint error = (uint)PAL_PenSetAutoPowerOffDelay(HandleValue((pal.CHandle*)h), delay);
        if (error != 0)
            PenOnError((LPen*)h, error);
    }

    // pal::CPen::OnNotify
    public static void PenOnNotify(pal.CPen* h)
    {
    }
}

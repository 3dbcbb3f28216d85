/*
 * Declares the native entry points this assembly calls (pen and manager functions from the pal
 * library, C and C++ runtime helpers, and Win32 window and message calls) and implements helper
 * methods over C++-style objects passed as raw pointers. The helpers read and write fixed byte
 * offsets and store pointers and handles in 4-byte int slots, so the layouts below assume 4-byte
 * pointers throughout. Handle wrappers keep a native handle at +4 and, for buffers, requests and
 * events, a cached data pointer at +8 that the Assign methods refresh after each handle change.
 * The string and vector helpers allocate through the imported @new and free through the imported
 * delete, and reset their fields after freeing so a second tidy or destruct finds nothing left to
 * free. Event callbacks go from the native side to delegates held on a static instance.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Security;

internal unsafe partial class Module {
    /// <summary>
    /// All imports here carry the same attribute pair and pass structures only as pointers, so no
    /// layout marshaling happens; the int results of the pal functions come back unchanged to the
    /// caller.
    /// </summary>
    [DllImport("msvcr80")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern void _CxxThrowException(void* exceptionObject, _s__ThrowInfo* throwInfo);

    [DllImport("pal")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern int PAL_CloseHandle(void* handle);

    [DllImport("pal")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern int PAL_DuplicateHandle(void* handle, void** duplicate);

    [DllImport("pal")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern int PAL_IdIsValid(void* id);

    [DllImport("pal")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern int PAL_IdCompare(void* first, void* second);

    [DllImport("pal")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern int PAL_IdToNum(void* id, ulong* number);

    [DllImport("pal")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern int PAL_CreateBuffer(uint bufferType, uint bufferSize, void** buffer);

    [DllImport("pal")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern int PAL_BufferPtr(void* buffer, _PAL_BUFFER** data);

    [DllImport("pal")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern int PAL_CreateRequest(ushort requestType, void** request);

    [DllImport("pal")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern int PAL_RequestPtr(void* request, _PAL_REQUEST** data);

    [DllImport("pal")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern int PAL_EventPtr(void* evt, _PAL_EVENT** data);

    /// <summary>
    /// The count is in bytes, and memmove allows the source and destination ranges to overlap;
    /// CharMove forwards to this import and returns its result.
    /// </summary>
    [DllImport("msvcrt")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern void* memmove(void* destination, void* source, uint count);

    /// <summary>
    /// Takes a window handle and a message number along with a context pointer, and returns a
    /// notification object through the last pointer.
    /// </summary>
    [DllImport("pal")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern int PAL_RegisterNotification(void* handle, HWND__* window, uint message, void* context, void** notification);

    [DllImport("user32")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern int DestroyWindow(HWND__* window);

    [DllImport("pal")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern int PAL_PenReset(void* penObj);

    [DllImport("pal")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern int PAL_PenSynchronize(void* penObj);

    [DllImport("pal")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern int PAL_PenClearMemory(void* penObj);

    [DllImport("pal")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern int PAL_PenWrite(void* penObj, void* inBuffer);

    [DllImport("pal")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern int PAL_PenRequest(void* penObj, void* reqObj);

    [DllImport("pal")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern int PAL_DfuDetach(void* penObj);

    [DllImport("pal")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern int PAL_DfuDownload(void* penObj, void* inBuffer, uint inAddress);

    [DllImport("pal")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern int PAL_DfuAbort(void* penObj);

    [DllImport("pal")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern int PAL_PenGetTotalMemory(void* penObj, uint* ptrTotal);

    [DllImport("pal")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern int PAL_PenGetTotalDataMemory(void* penObj, uint* ptrTotal);

    [DllImport("pal")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern int PAL_PenGetFWVersion(void* penObj, ushort* ptrVersion);

    [DllImport("pal")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern int PAL_PenGetPWAVersion(void* penObj, ushort* ptrVersion);

    [DllImport("pal")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern int PAL_PenGetBatteryRange(void* penObj, ushort* ptrMinVoltage, ushort* ptrMaxVoltage);

    [DllImport("pal")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern int PAL_PenGetPressureRange(void* penObj, ushort* ptrMinPressure, ushort* ptrMaxPressure);

    [DllImport("pal")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern int PAL_PenGetUsedStrokesMemory(void* penObj, uint* ptrTotal);

    [DllImport("pal")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern int PAL_PenGetFreeStrokesMemory(void* penObj, uint* ptrTotal);

    [DllImport("pal")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern int PAL_PenGetBatteryLevel(void* penObj, ushort* ptrLevel);

    [DllImport("pal")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern int PAL_PenGetBatteryRemainingCapacity(void* penObj, byte* ptrCapacity);

    [DllImport("pal")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern int PAL_PenGetBatteryChargerDetected(void* penObj, int* ptrDetected);

    [DllImport("pal")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern int PAL_PenGetBatteryChargerType(void* penObj, byte* ptrType);

    [DllImport("pal")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern int PAL_PenGetBatteryRecharging(void* penObj, int* ptrRecharging);

    [DllImport("pal")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern int PAL_PenGetPropertiesMemoryUsed(void* penObj, uint* ptrMemory);

    [DllImport("pal")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern int PAL_PenSetVibratingSystem(void* penObj, int vibratingSystem);

    [DllImport("pal")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern int PAL_PenGetVibratingSystem(void* penObj, int* pVibratingSystem);

    [DllImport("pal")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern int PAL_PenSetAutoPowerOffDelay(void* penObj, ushort inThreshold);

    [DllImport("pal")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern int PAL_PenGetAutoPowerOffDelay(void* penObj, ushort* pThreshold);

    [DllImport("pal")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern int PAL_PenGetDateTime(void* penObj, ulong* ptrDate);

    [DllImport("pal")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern int PAL_PenSetTestMode(void* penObj, int testMode);

    [DllImport("pal")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern int PAL_PenGetTestMode(void* penObj, int* pTestMode);

    [DllImport("pal")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern int PAL_PenSetVibratorState(void* penObj, int vibratorState);

    [DllImport("pal")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern int PAL_PenGetVibratorState(void* penObj, int* pVibratorState);

    [DllImport("pal")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern int PAL_PenSetLedColor(void* penObj, byte inLedType, byte ledColor);

    [DllImport("pal")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern int PAL_PenGetLedColor(void* penObj, byte inLedType, byte* pLedDigits);

    [DllImport("pal")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern int PAL_PenGetPressureThreshold(void* penObj, byte* pThreshold);

    [DllImport("pal")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern int PAL_PenSetProductionTestFW(void* penObj, ushort fwValue);

    [DllImport("pal")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern int PAL_PenEraseProductionTestFW(void* penObj, ushort fwValue);

    [DllImport("pal")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern int PAL_PenGetTemperature(void* penObj, byte* pTemperature);

    [DllImport("pal")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern int PAL_PenSetTipState(void* penObj, int inTipOn);

    [DllImport("pal")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern int PAL_PenGetPositioningStatistics(void* penObj, uint* pMinFsrAnomaly, uint* pMaxFsrAnomaly, uint* pMinPosAnomaly, uint* pMaxPosAnomaly);

    [DllImport("pal")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern int PAL_PenGetManufTestStatus(void* penObj, byte* pTestCode, int* pTestStatus);

    [DllImport("pal")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern int PAL_PenId(void* penObj, void** ptrId);

    [DllImport("pal")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern int PAL_ManagerPopulate(void* manager);

    [DllImport("pal")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern int PAL_Manager(ushort type, void** ptrManager);

    [DllImport("msvcr80")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern void delete(void* block);

    /// <summary>
    /// Allocates size bytes. The vector allocators pass count &lt;&lt; 2, so a request for 3
    /// elements asks for 12 bytes.
    /// </summary>
    [DllImport("msvcr80")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern void* @new(uint size);

    [DllImport("msvcr80")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern void ReleaseBlock(void* block);

    [DllImport("user32")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern int DispatchMessageA(tagMSG* msg);

    [DllImport("user32")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern int PeekMessageA(tagMSG* msg, HWND__* window, uint wMsgFilterMin, uint wMsgFilterMax, uint wRemoveMsg);

    [DllImport("msvcr80")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern void __CxxUnregisterExceptionObject(void* storage, int rethrow);

    [DllImport("msvcr80")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern int __CxxRegisterExceptionObject(void* exceptionPointers, void* storage);

    [DllImport("user32")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern int DefWindowProcA(HWND__* window, uint message, uint wParam, int lParam);

    [DllImport("msvcr80")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern int __CxxQueryExceptionSize();

    [DllImport("msvcr80")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern int __CxxDetectRethrow(void* exceptionPointers);

    [DllImport("msvcr80")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern int __CxxExceptionFilter(void* exceptionPointers, void* type, int adjectives, void* build);

    [DllImport("kernel32")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern uint GetLastError();

    [DllImport("msvcr80")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern void ExceptionDestruct(exception* h);

    [DllImport("msvcr80")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern exception* ExceptionConstruct(exception* h);

    [DllImport("msvcr80")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern exception* ExceptionConstruct(exception* h, exception* other);

    [DllImport("msvcp80")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern void LockitDestruct(std._Lockit* h);

    [DllImport("msvcp80")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern std._Lockit* LockitConstruct(std._Lockit* h, int kind);

    [DllImport("msvcr80")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern int NativeHelper(void* target, uint size, void* where);

    [DllImport("user32")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern ushort RegisterClassA(tagWNDCLASSA* lpWndClass);

    [DllImport("user32")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern int GetClassInfoA(HINSTANCE__* hInstance, sbyte* lpClassName, tagWNDCLASSA* lpWndClass);

    [DllImport("pal")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern int PAL_PenGetImage(void* penObj, ushort width, ushort height, void** ptrImage);

    [DllImport("user32")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern HWND__* CreateWindowExA(uint dwExStyle, sbyte* lpClassName, sbyte* lpWindowName, uint dwStyle, int x, int y, int nWidth, int nHeight, HWND__* hWndParent, HMENU__* hMenu, HINSTANCE__* hInstance, void* lpParam);

    [DllImport("msvcp80")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern void StringBaseLengthError(std._String_base* h);

    [DllImport("pal")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern int PAL_PenClose(void* penObj);

    [DllImport("msvcp80")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern void StringBaseRangeError(std._String_base* h);

    /// <summary>
    /// This import and the next three share one shape: a caller-owned sbyte buffer, its size in
    /// bytes and a uint* through which a length is written.
    /// </summary>
    [DllImport("pal")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern int PAL_ErrorDescription(uint error, sbyte* buffer, uint bufferSize, uint* length);

    [DllImport("pal")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern int PAL_IdToString(void* id, sbyte* buffer, uint bufferSize, uint* length);

    [DllImport("pal")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern int PAL_EventDescription(uint notif, uint wparam, uint lparam, sbyte* buffer, uint bufferSize, uint* length);

    [DllImport("pal")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern int PAL_PenName(void* penObj, sbyte* buffer, uint bufferSize, uint* length);

    [DllImport("kernel32")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern void Sleep(uint dwMilliseconds);

    /// <summary>
    /// The string constructor and StringAssign overloads that take sbyte* call this import, so
    /// their input must be non-null and NUL-terminated.
    /// </summary>
    [DllImport("msvcrt")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern uint strlen(sbyte* text);
}

unsafe partial class Module {
    /// <summary>
    /// A UIntConstIterator is a single 4-byte pointer slot, so copying one copies that slot and
    /// nothing else.
    /// </summary>
    public static std.UIntConstIterator* UIntConstIteratorCopy(std.UIntConstIterator* h, std.UIntConstIterator* iter)
    {
        *(int*)h = *(int*)iter;
        return h;
    }

    /// <summary>
    /// Reads the iterator's slot back as a uint pointer; no bounds are checked.
    /// </summary>
    public static uint* UIntConstIteratorPtr(std.UIntConstIterator* h)
    {
        return (uint*)*(int*)h;
    }

    /// <summary>
    /// A CException holds only its code, stored in its first 4 bytes.
    /// </summary>
    public static pal.CException* CExceptionConstruct(pal.CException* h, int code)
    {
        *(int*)h = code;
        return h;
    }

    /// <summary>
    /// CHandle keeps its native handle at offset +4; the Assign methods below read the same slot
    /// when refreshing their cached data pointers.
    /// </summary>
    public static void* HandleValue(pal.CHandle* h)
    {
        return (void*)*(int*)((nint)h + 4);
    }

    /// <summary>
    /// The handle-owning wrappers (single-instance handle, id, request, image, buffer, event) each
    /// destruct by casting to CHandle and calling HandleClose, so each must start with the CHandle
    /// layout.
    /// </summary>
    public static void SingleInstanceHandleDestruct(pal.CSingleInstanceHandle* h)
    {
        HandleClose((pal.CHandle*)h);
    }

    public static void IdDestruct(pal.CId* h)
    {
        HandleClose((pal.CHandle*)h);
    }

    /// <summary>
    /// Returns the data pointer cached at +8 by BufferAssign; reading it does not query the native
    /// side again, so it stays tied to whichever handle was assigned last.
    /// </summary>
    public static _PAL_BUFFER* BufferData(pal.CBuffer* h)
    {
        return (_PAL_BUFFER*)*(int*)((nint)h + 8);
    }

    public static void RequestDestruct(pal.CRequest* h)
    {
        HandleClose((pal.CHandle*)h);
    }

    public static void ImageDestruct(pal.CImage* h)
    {
        HandleClose((pal.CHandle*)h);
    }

    /// <summary>
    /// Same cached-pointer scheme as BufferData, with the slot at +8 filled by EventAssign.
    /// </summary>
    public static _PAL_EVENT* EventData(pal.CEvent* h)
    {
        return (_PAL_EVENT*)*(int*)((nint)h + 8);
    }

    public static void PenOnEvent(pal.CPen* h, uint evt, uint param1, uint param2)
    {
    }

    public static void ManagerOnEvent(pal.CManager* h, uint evt, uint param1, uint param2)
    {
    }

    public static void BufferDestruct(pal.CBuffer* h)
    {
        HandleClose((pal.CHandle*)h);
    }

    /// <summary>
    /// The order is needed: HandleAssign first replaces the handle at +4, then BufferPtr runs on
    /// that new handle and its result goes into +8. Swapping the steps would leave +8 holding the
    /// previous buffer's data.
    /// </summary>
    public static pal.CBuffer* BufferAssign(pal.CBuffer* h, pal.CBuffer* buffer)
    {
        HandleAssign((pal.CHandle*)h, (pal.CHandle*)buffer);
        *(int*)((nint)h + 8) = (int)BufferPtr(*(int*)((nint)h + 4));
        return h;
    }

    /// <summary>
    /// Same two-step order as BufferAssign: replace the handle, then cache RequestPtr of the new
    /// handle at +8.
    /// </summary>
    public static pal.CRequest* RequestAssign(pal.CRequest* h, pal.CRequest* rhs)
    {
        HandleAssign((pal.CHandle*)h, (pal.CHandle*)rhs);
        *(int*)((nint)h + 8) = (int)RequestPtr(*(int*)((nint)h + 4));
        return h;
    }

    public static void EventDestruct(pal.CEvent* h)
    {
        HandleClose((pal.CHandle*)h);
    }

    /// <summary>
    /// Same two-step order again, with EventPtr refreshing the cached pointer at +8.
    /// </summary>
    public static pal.CEvent* EventAssign(pal.CEvent* h, pal.CEvent* rhs)
    {
        HandleAssign((pal.CHandle*)h, (pal.CHandle*)rhs);
        *(int*)((nint)h + 8) = (int)EventPtr(*(int*)((nint)h + 4));
        return h;
    }

    /// <summary>
    /// Creates a window with zero position and size, no parent and no menu, using the class name
    /// NotifierRegisterClass returns for this instance.
    /// </summary>
    public static bool NotifierCreate(pal.CEventNotifier* h, HINSTANCE__* instance)
    {
        // The handle is stored even when it is null, so a failed create leaves 0 in the slot and
        // the later destruct and delete paths skip DestroyWindow.
        HWND__* window = CreateWindowExA(0, NotifierRegisterClass(instance), null, 0x80000000, 0, 0, 0, 0, null, null, instance, null);
        *(int*)h = (int)window;
        return window != null;
    }

    /// <summary>
    /// The first 4 bytes of the notifier hold its window handle.
    /// </summary>
    public static void NotifierDestroy(pal.CEventNotifier* h)
    {
        uint window = (uint)*(int*)h;
        // A zero slot means there is no window, so calling this twice destroys the window once
        // only.
        if (window != 0) {
            // The slot is cleared after destruction so NotifierDestruct and NotifierDelete later
            // see 0 and do not destroy the same window again.
            DestroyWindow((HWND__*)window);
            *(int*)h = 0;
        }
    }

    /// <summary>
    /// Unlike the buffer, request and event wrappers, CId keeps no cached data pointer, so only the
    /// handle is replaced.
    /// </summary>
    public static pal.CId* IdAssign(pal.CId* h, pal.CId* id)
    {
        HandleAssign((pal.CHandle*)h, (pal.CHandle*)id);
        return h;
    }
}

unsafe partial class Module {
    /// <summary>
    /// String layout as used here: +20 holds the length (what StringSize returns) and +24 a
    /// selector. When the selector is 16 or more, +4 holds a heap pointer; otherwise the characters
    /// sit inline from +4. Writing 15 picks the inline form, and the zero byte at +4 makes it an
    /// empty NUL-terminated string.
    /// </summary>
    public static std.String* StringConstruct(std.String* h)
    {
        *(int*)((nint)h + 24) = 15;
        *(int*)((nint)h + 20) = 0;
        *(sbyte*)((nint)h + 4) = 0;
        return h;
    }

    /// <summary>
    /// Uses the same selector test as StringPtr and stores the chosen address in the one-slot
    /// iterator.
    /// </summary>
    public static std.StringIterator* StringBegin(std.String* h, std.StringIterator* result)
    {
        int first = (16u <= (uint)*(int*)((nint)h + 24)) ? *(int*)((nint)h + 4) : (int)((nint)h + 4);
        *(int*)result = first;
        return result;
    }

    /// <summary>
    /// Example: with length 5, newsize 3 erases from position 3 with a count of uint.MaxValue;
    /// newsize 8 appends 3 zero characters. A newsize equal to the length takes the erase branch
    /// starting at the end.
    /// </summary>
    public static void StringResize(std.String* h, uint newsize)
    {
        uint size = (uint)*(int*)((nint)h + 20);
        if (newsize <= size) {
            StringErase(h, newsize, uint.MaxValue);
        } else {
            StringAppend(h, newsize - size, 0);
        }
    }

    /// <summary>
    /// This allocator limit is uint.MaxValue, while StringMaxSize reports 0xfffffffe for the string
    /// itself.
    /// </summary>
    public static uint CharAllocatorMaxSize(std.CharAllocator* h)
    {
        return uint.MaxValue;
    }

    /// <summary>
    /// The string iterator is a single pointer slot, read back here as a char pointer.
    /// </summary>
    public static sbyte* StringIteratorPtr(std.StringIterator* h)
    {
        return (sbyte*)*(int*)h;
    }

    /// <summary>
    /// Same as the overload above, except growth pads with ch instead of zero characters: length 2,
    /// newsize 4 and ch 'x' append "xx".
    /// </summary>
    public static void StringResize(std.String* h, uint newsize, sbyte ch)
    {
        uint size = (uint)*(int*)((nint)h + 20);
        if (newsize <= size) {
            StringErase(h, newsize, uint.MaxValue);
        } else {
            StringAppend(h, newsize - size, ch);
        }
    }

    /// <summary>
    /// Stores the raw char pointer as the iterator's only slot; no range is checked.
    /// </summary>
    public static std.StringIterator* StringIteratorConstruct(std.StringIterator* h, sbyte* rhs)
    {
        *(int*)h = (int)rhs;
        return h;
    }

    /// <summary>
    /// Copies exactly one character.
    /// </summary>
    public static void CharAssign(sbyte* left, sbyte* right)
    {
        *left = *right;
    }

    public static uint StringMaxSize(std.String* h)
    {
        return 0xfffffffe;
    }

    /// <summary>
    /// Allocates count bytes, one per char; the where hint is ignored. The block is released by
    /// CharAllocatorDeallocate, which calls delete.
    /// </summary>
    public static sbyte* CharAllocatorAllocate(std.CharAllocator* h, uint count, void* where)
    {
        return (sbyte*)@new(count);
    }

    /// <summary>
    /// Same allocation as CharAllocatorAllocate: count bytes, with the second argument only
    /// selecting this overload.
    /// </summary>
    public static sbyte* AllocateArray(uint count, sbyte* where)
    {
        return (sbyte*)@new(count);
    }

    /// <summary>
    /// Delegates to memmove, so overlapping ranges are copied correctly; the result is the
    /// destination pointer.
    /// </summary>
    public static sbyte* CharMove(sbyte* destination, sbyte* source, uint count)
    {
        return (sbyte*)memmove(destination, source, count);
    }

    /// <summary>
    /// Example: a fresh string has selector 15, so this returns h + 4 itself; once the selector is
    /// 16 or more, it returns the heap pointer stored at +4.
    /// </summary>
    public static sbyte* StringPtr(std.String* h)
    {
        return (16u <= (uint)*(int*)((nint)h + 24)) ? (sbyte*)*(int*)((nint)h + 4) : (sbyte*)((nint)h + 4);
    }

    /// <summary>
    /// When built is false, nothing is freed even if the selector is 16 or more. Either way the
    /// string is reset to the empty inline state, so a second call with built true finds selector
    /// 15 and frees nothing.
    /// </summary>
    public static void StringTidy(std.String* h, bool built)
    {
        if (built && 16u <= (uint)*(int*)((nint)h + 24)) {
            delete((void*)*(int*)((nint)h + 4));
        }
        *(int*)((nint)h + 24) = 15;
        *(int*)((nint)h + 20) = 0;
        *(sbyte*)((nint)h + 4) = 0;
    }

    /// <summary>
    /// The count is ignored; delete frees the whole block.
    /// </summary>
    public static void CharAllocatorDeallocate(std.CharAllocator* h, sbyte* buffer, uint count)
    {
        delete(buffer);
    }

    /// <summary>
    /// The allocators are stateless, so constructing one just returns the pointer given; the
    /// StringVal and copy-constructor overloads below do the same.
    /// </summary>
    public static std.CharAllocator* CharAllocatorConstruct(std.CharAllocator* h)
    {
        return h;
    }

    public static std.StringVal* StringValConstruct(std.StringVal* h, std.CharAllocator* other)
    {
        return h;
    }

    public static std.CharAllocator* CharAllocatorConstruct(std.CharAllocator* h, std.CharAllocator* other)
    {
        return h;
    }

    /// <summary>
    /// The empty inline state is written first so StringAssign starts from a string that owns no
    /// heap block; start 0 with count uint.MaxValue asks for the whole of rhs.
    /// </summary>
    public static std.String* StringConstruct(std.String* h, std.String* rhs)
    {
        *(int*)((nint)h + 24) = 15;
        *(int*)((nint)h + 20) = 0;
        *(sbyte*)((nint)h + 4) = 0;
        StringAssign(h, rhs, 0u, uint.MaxValue);
        return h;
    }

    /// <summary>
    /// Reads the stored length at +20 directly; no NUL scan takes place, so embedded zero bytes
    /// count toward the size.
    /// </summary>
    public static uint StringSize(std.String* h)
    {
        return (uint)*(int*)((nint)h + 20);
    }

    /// <summary>
    /// Uses the same selector test as StringPtr and returns the same address.
    /// </summary>
    public static sbyte* StringCStr(std.String* h)
    {
        return (16u <= (uint)*(int*)((nint)h + 24)) ? (sbyte*)*(int*)((nint)h + 4) : (sbyte*)((nint)h + 4);
    }

    /// <summary>
    /// Works like StringTidy with built set to true: it frees a heap buffer when the selector is 16
    /// or more, then resets to the empty inline state so a repeated destruct does not free again.
    /// </summary>
    public static void StringDestruct(std.String* h)
    {
        if (16u <= (uint)*(int*)((nint)h + 24)) {
            delete((void*)*(int*)((nint)h + 4));
        }
        *(int*)((nint)h + 24) = 15;
        *(int*)((nint)h + 20) = 0;
        *(sbyte*)((nint)h + 4) = 0;
    }
}

unsafe partial class Module {

    /// <summary>
    /// A zero window slot makes NotifierDestruct and NotifierDelete skip DestroyWindow when
    /// NotifierCreate was never called or failed.
    /// </summary>
    public static pal.CEventNotifier* NotifierConstruct(pal.CEventNotifier* h)
    {
        *(int*)h = 0;
        return h;
    }

    /// <summary>
    /// The zero test here and the one inside NotifierDestroy mean an empty notifier does no work.
    /// </summary>
    public static void NotifierDestruct(pal.CEventNotifier* h)
    {
        if (*(int*)h != 0)
            NotifierDestroy(h);
    }

    /// <summary>
    /// Returns the address of the id embedded at +16 inside the pen, not a copy; it is valid only
    /// as long as the pen is, and assigning through it changes the pen's own id.
    /// </summary>
    public static pal.CId* PenGetId(pal.CPen* h)
    {
        return (pal.CId*)((nint)h + 16);
    }

    /// <summary>
    /// The window is destroyed first if present; bit 0 of flags then decides whether the notifier's
    /// own storage is released with delete. The pointer is returned in both cases.
    /// </summary>
    public static void* NotifierDelete(pal.CEventNotifier* h, uint flags)
    {
        if (*(int*)h != 0)
            NotifierDestroy(h);

        if ((flags & 1u) != 0u) {
            delete(h);
        }
        return (void*)h;
    }

    /// <summary>
    /// Each of these three callbacks reads the static m_ptrPalNet instance, so that instance must
    /// be set before any callback fires or the field access throws NullReferenceException. A null
    /// delegate is skipped; a set one runs synchronously on the calling thread.
    /// </summary>
    public static void CALLBACK_onPenDisconnect()
    {
        if (Calbelia.Pen.PalNet.m_ptrPalNet.m_onPenDisconnect != null) {
            Calbelia.Pen.PalNet.m_ptrPalNet.m_onPenDisconnect();
        }
        return;
    }

    /// <summary>
    /// Same pattern as the disconnect callback, for the reconnect delegate.
    /// </summary>
    public static void CALLBACK_onPenReconnect()
    {
        if (Calbelia.Pen.PalNet.m_ptrPalNet.m_onPenReconnect != null) {
            Calbelia.Pen.PalNet.m_ptrPalNet.m_onPenReconnect();
        }
        return;
    }

    /// <summary>
    /// Same pattern again, for the new-pen delegate.
    /// </summary>
    public static void CALLBACK_onNewPen()
    {
        if (Calbelia.Pen.PalNet.m_ptrPalNet.m_onNewPen != null) {
            Calbelia.Pen.PalNet.m_ptrPalNet.m_onNewPen();
        }
        return;
    }

    /// <summary>
    /// Only a reason code of 1 stores the module handle in DllInstance; other codes leave it
    /// unchanged, and every call returns 1.
    /// </summary>
    public static int DllMain(void* hModule, uint ul_reason_for_call, void* lpReserved)
    {
        if (1 == ul_reason_for_call) {
            DllInstance = (HINSTANCE__*)hModule;
        }
        return 1;
    }

    /// <summary>
    /// A pen counts as open when the 4-byte value at +52 is nonzero.
    /// </summary>
    public static bool PenIsOpen(pal.CPen* h)
    {
        return 0 != *(int*)((nint)h + 52);
    }

    public static void ManagerOnError(LManager* h, uint error)
    {
    }

    /// <summary>
    /// Vector layout: +4 points to the first element, +8 to one past the last used element, +12 to
    /// the end of the allocated storage. All three zero means empty with no block; the first 4
    /// bytes are not touched.
    /// </summary>
    public static std.PenVector* PenVectorConstruct(std.PenVector* h)
    {
        *(int*)((nint)h + 4) = 0;
        *(int*)((nint)h + 8) = 0;
        *(int*)((nint)h + 12) = 0;
        return h;
    }

    /// <summary>
    /// Frees only the pointer array; the LPen objects those pointers refer to are not deleted here,
    /// so ownership of the pens lies elsewhere.
    /// </summary>
    public static void PenVectorDestruct(std.PenVector* h)
    {
        uint first = (uint)*(int*)((nint)h + 4);
        if (first != 0)
            delete((void*)first);
        *(int*)((nint)h + 4) = 0;
        *(int*)((nint)h + 8) = 0;
        *(int*)((nint)h + 12) = 0;
        return;
    }

    /// <summary>
    /// The const and non-const Begin overloads both copy the first-element slot at +4.
    /// </summary>
    public static std.PenConstIterator* PenVectorBegin(std.PenVector* h, std.PenConstIterator* result)
    {
        *(int*)result = *(int*)((nint)h + 4);
        return result;
    }

    public static std.PenIterator* PenVectorBegin(std.PenVector* h, std.PenIterator* result)
    {
        *(int*)result = *(int*)((nint)h + 4);
        return result;
    }

    /// <summary>
    /// Both End overloads copy the slot at +8, one past the last used element, so Begin equals End
    /// on an empty vector.
    /// </summary>
    public static std.PenConstIterator* PenVectorEnd(std.PenVector* h, std.PenConstIterator* result)
    {
        *(int*)result = *(int*)((nint)h + 8);
        return result;
    }

    public static std.PenIterator* PenVectorEnd(std.PenVector* h, std.PenIterator* result)
    {
        *(int*)result = *(int*)((nint)h + 8);
        return result;
    }

    /// <summary>
    /// Returns the address of the element slot (an LPen**), not the pen itself.
    /// </summary>
    public static LPen** PenConstIteratorDeref(std.PenConstIterator* h)
    {
        return (LPen**)*(int*)h;
    }

    /// <summary>
    /// Adding 4 bytes moves the iterator forward by one pointer element.
    /// </summary>
    public static std.PenConstIterator* PenConstIteratorIncrement(std.PenConstIterator* h)
    {
        *(int*)h = *(int*)h + 4;
        return h;
    }

    /// <summary>
    /// Iterators compare by address only, so iterators from different vectors can compare unequal
    /// even when both are at their end.
    /// </summary>
    public static bool PenConstIteratorNotEqual(std.PenConstIterator* lhs, std.PenConstIterator* rhs)
    {
        return *(int*)lhs != *(int*)rhs;
    }

    public static std.PenIterator* PenIteratorConstruct(std.PenIterator* h, std.PenConstIterator* rhs)
    {
        *(int*)h = *(int*)rhs;
        return h;
    }

    public static LPen** PenIteratorDeref(std.PenIterator* h)
    {
        return (LPen**)*(int*)h;
    }

    public static std.PenIterator* PenIteratorIncrement(std.PenIterator* h)
    {
        *(int*)h = *(int*)h + 4;
        return h;
    }

    public static bool PenIteratorNotEqual(std.PenIterator* lhs, std.PenIterator* rhs)
    {
        return *(int*)lhs != *(int*)rhs;
    }

    /// <summary>
    /// Example: first 0x1000 and end of storage 0x1010 give 16 bytes &gt;&gt; 2 = 4 elements. A
    /// zero first slot reports 0 without reading +12.
    /// </summary>
    public static uint PenVectorCapacity(std.PenVector* h)
    {
        uint first = (uint)*(int*)((nint)h + 4);
        return (0 == first) ? 0 : (uint)(*(int*)((nint)h + 12) - (int)first >> 2);
    }

    /// <summary>
    /// Example: first 0x1000 and last 0x100C give 12 bytes &gt;&gt; 2 = 3 elements.
    /// </summary>
    public static uint PenVectorSize(std.PenVector* h)
    {
        uint first = (uint)*(int*)((nint)h + 4);
        return (0 == first) ? 0 : (uint)(*(int*)((nint)h + 8) - (int)first >> 2);
    }

    /// <summary>
    /// All three slots are cleared first, so a size of 0 leaves an empty vector with no block and
    /// returns false.
    /// </summary>
    public static bool PenVectorAllocate(std.PenVector* h, uint size)
    {
        *(int*)((nint)h + 4) = 0;
        *(int*)((nint)h + 8) = 0;
        *(int*)((nint)h + 12) = 0;
        // The limit 0x3fffffff keeps the byte count within 32 bits: 0x3fffffff * 4 = 0xFFFFFFFC.
        if (0 == size)
            return false;
        else if (0x3fffffff < size) {
            PenVectorLengthError(h);
        } else {
            // Example: size 3 gives 12 bytes; first and last both point at the new block and end
            // of storage at block + 12, an empty vector with room for 3.
            uint bytes = size * 4u;
            int first = (int)@new(bytes);
            *(int*)((nint)h + 4) = first;
            *(int*)((nint)h + 8) = first;
            *(int*)((nint)h + 12) = (int)bytes + first;
        }
        return true;
    }

    /// <summary>
    /// Same release as PenVectorDestruct: the array is deleted and all three slots are zeroed so a
    /// later tidy finds nothing to free.
    /// </summary>
    public static void PenVectorTidy(std.PenVector* h)
    {
        uint first = (uint)*(int*)((nint)h + 4);
        if (first != 0)
            delete((void*)first);
        *(int*)((nint)h + 4) = 0;
        *(int*)((nint)h + 8) = 0;
        *(int*)((nint)h + 12) = 0;
        return;
    }

    /// <summary>
    /// Writes count copies of *val starting at ptr and returns one past the last written slot:
    /// count 3 returns ptr + 12 bytes.
    /// </summary>
    public static LPen** PenVectorFill(std.PenVector* h, LPen** ptr, uint count, LPen** val)
    {
        PenUninitializedFill(ptr, count, val, (std.PenAllocator*)h, default(std._Nonscalar_ptr_iterator_tag));
        return (LPen**)((nint)ptr + (int)(count * 4u));
    }

    public static std.PenVectorVal* PenVectorValConstruct(std.PenVectorVal* h, std.PenAllocator* rhs)
    {
        return h;
    }

    public static std.PenAllocator* PenAllocatorConstruct(std.PenAllocator* h)
    {
        return h;
    }

    /// <summary>
    /// Stores the element address as the iterator's only slot.
    /// </summary>
    public static std.PenConstIterator* PenConstIteratorConstruct(std.PenConstIterator* h, LPen** rhs)
    {
        *(int*)h = (int)rhs;
        return h;
    }

    public static LPen** PenConstIteratorNode(std.PenConstIterator* h)
    {
        return (LPen**)*(int*)h;
    }

    /// <summary>
    /// Same address comparison as PenConstIteratorNotEqual, with the opposite result.
    /// </summary>
    public static bool PenConstIteratorEqual(std.PenConstIterator* lhs, std.PenConstIterator* rhs)
    {
        return *(int*)lhs == *(int*)rhs;
    }

    public static std.PenIterator* PenIteratorConstruct(std.PenIterator* h, LPen** rhs)
    {
        *(int*)h = (int)rhs;
        return h;
    }

    public static bool PenIteratorEqual(std.PenIterator* lhs, std.PenIterator* rhs)
    {
        return *(int*)lhs == *(int*)rhs;
    }

    /// <summary>
    /// Matches the limit PenVectorAllocate checks before allocating.
    /// </summary>
    public static uint PenVectorMaxSize(std.PenVector* h)
    {
        return 0x3fffffff;
    }

    public static void PenVectorDestroyRange(std.PenVector* h, LPen** first, LPen** last)
    {
    }
}

unsafe partial class Module {

    public static std.PenAllocator* PenAllocatorConstruct(std.PenAllocator* h, std.PenAllocator* rhs)
    {
        return h;
    }

    /// <summary>
    /// Allocates count &lt;&lt; 2 bytes with the where hint ignored; counts up to
    /// PenAllocatorMaxSize fit 32 bits, as 0x3fffffff &lt;&lt; 2 = 0xFFFFFFFC.
    /// </summary>
    public static LPen** PenAllocatorAllocate(std.PenAllocator* h, uint count, void* where)
    {
        return (LPen**)@new(count << 2);
    }

    /// <summary>
    /// The count is ignored; delete frees the whole array.
    /// </summary>
    public static void PenAllocatorDeallocate(std.PenAllocator* h, LPen** ptr, uint count)
    {
        delete(ptr);
    }

    public static std.PenConstIterator* PenConstIteratorConstruct(std.PenConstIterator* h, std.PenConstIterator* iter)
    {
        *(int*)h = *(int*)iter;
        return h;
    }

    /// <summary>
    /// Moves by off elements of 4 bytes each; a negative off moves backward, so off -2 from 0x1008
    /// gives 0x1000.
    /// </summary>
    public static std.PenConstIterator* PenConstIteratorAdd(std.PenConstIterator* h, std.PenConstIterator* result, int off)
    {
        *(int*)result = off * 4 + *(int*)h;
        return result;
    }

    /// <summary>
    /// Gives the distance in elements, and the arithmetic shift keeps the sign: 0x1000 minus 0x1008
    /// is -8 bytes, and -8 &gt;&gt; 2 = -2.
    /// </summary>
    public static int PenConstIteratorDifference(std.PenConstIterator* h, std.PenConstIterator* other)
    {
        return *(int*)h - *(int*)other >> 2;
    }

    public static uint PenAllocatorMaxSize(std.PenAllocator* h)
    {
        return 0x3fffffff;
    }

    /// <summary>
    /// The mirror of PenConstIteratorAdd: off 2 from 0x1008 gives 0x1000.
    /// </summary>
    public static std.PenConstIterator* PenConstIteratorSubtract(std.PenConstIterator* h, std.PenConstIterator* result, int off)
    {
        *(int*)result = *(int*)h - (off << 2);
        return result;
    }

    /// <summary>
    /// The four-argument form only adds a default iterator tag so the five-argument overload is
    /// chosen.
    /// </summary>
    public static void PenUninitializedFill(LPen** first, uint count, LPen** val, std.PenAllocator* al)
    {
        PenUninitializedFill(first, count, val, al, default(std._Nonscalar_ptr_iterator_tag));
    }

    public static void DestroyRange(LPen** first, LPen** last, std.PenAllocator* al)
    {
    }

    /// <summary>
    /// Same byte count as PenAllocatorAllocate: count &lt;&lt; 2, one 4-byte slot per pen pointer.
    /// </summary>
    public static LPen** AllocateArray(uint count, LPen** where)
    {
        return (LPen**)@new(count << 2);
    }

    /// <summary>
    /// The PointerCategory overloads ignore their arguments and return a default tag; the type of
    /// the tag is what selects an overload.
    /// </summary>
    public static std._Nonscalar_ptr_iterator_tag PointerCategory(LPen*** first, LPen*** last)
    {
        return default(std._Nonscalar_ptr_iterator_tag);
    }

    public static void DestroyRange(LPen** first, LPen** last, std.PenAllocator* al, std._Nonscalar_ptr_iterator_tag tag)
    {
    }

    public static std._Nonscalar_ptr_iterator_tag PointerCategory(std.PenConstIterator* first, std.PenConstIterator* last)
    {
        return default(std._Nonscalar_ptr_iterator_tag);
    }

    /// <summary>
    /// A null ptr is skipped; otherwise the 4-byte pointer value is copied, so both slots refer to
    /// the same pen.
    /// </summary>
    public static void PenAllocatorConstructAt(std.PenAllocator* h, LPen** ptr, LPen** val)
    {
        if (ptr != null) {
            *(int*)ptr = *(int*)val;
        }
    }

    public static void PenAllocatorDestroyAt(std.PenAllocator* h, LPen** ptr)
    {
    }

    /// <summary>
    /// Moves back one pointer element, 4 bytes.
    /// </summary>
    public static std.PenConstIterator* PenConstIteratorDecrement(std.PenConstIterator* h)
    {
        *(int*)h = *(int*)h - 4;
        return h;
    }

    public static std._Nonscalar_ptr_iterator_tag PointerCategory(std.PenConstIterator* first, LPen*** last)
    {
        return default(std._Nonscalar_ptr_iterator_tag);
    }

    /// <summary>
    /// Same null-guarded copy of a pointer value as PenAllocatorConstructAt, without an allocator
    /// argument.
    /// </summary>
    public static void ConstructAt(LPen** ptr, LPen** val)
    {
        if (ptr != null) {
            *(int*)ptr = *(int*)val;
        }
    }

    public static void DestroyAt(LPen** ptr)
    {
    }
}

unsafe partial class Module {
    /// <summary>
    /// The placement form performs no allocation: it returns where unchanged and ignores size, so
    /// where must already point to usable memory.
    /// </summary>
    public static void* @new(uint size, void* where)
    {
        return where;
    }

    /// <summary>
    /// The message string sits at +12 inside the error object; the returned pointer refers to that
    /// string's own storage and lives only as long as the error object.
    /// </summary>
    public static sbyte* LogicErrorWhat(std.logic_error* h)
    {
        return StringCStr((std.String*)((nint)h + 12));
    }

    /// <summary>
    /// Sets the empty inline state, then assigns strlen(rhs) characters, so rhs must be a non-null
    /// NUL-terminated string.
    /// </summary>
    public static std.String* StringConstruct(std.String* h, sbyte* rhs)
    {
        *(int*)((nint)h + 24) = 15;
        *(int*)((nint)h + 20) = 0;
        *(sbyte*)((nint)h + 4) = 0;
        StringAssign(h, rhs, strlen(rhs));
        return h;
    }

    /// <summary>
    /// Measures rhs with strlen and forwards to the length-taking overload.
    /// </summary>
    public static std.String* StringAssign(std.String* h, sbyte* rhs)
    {
        return StringAssign(h, rhs, strlen(rhs));
    }

    /// <summary>
    /// A thin forward to strlen; the pointer must be non-null and NUL-terminated.
    /// </summary>
    public static uint CharLength(sbyte* ptr)
    {
        return strlen(ptr);
    }

    public static void PenOnError(LPen* h, uint error)
    {
    }

    /// <summary>
    /// Reinterprets the LPen pointer as a CPen pointer at the same address, with no offset
    /// adjustment, and forwards to that overload.
    /// </summary>
    public static void PenOnNotify(LPen* h)
    {
        PenOnNotify((pal.CPen*)h);
    }

    public static void PenOnBuffer(LPen* h, uint bufferId, uint bytes)
    {
    }

    public static std.t* ValueCopyConstruct(std.t* h, std.t* val)
    {
        return h;
    }

    /// <summary>
    /// Same layout as logic_error: the message string is at +12.
    /// </summary>
    public static sbyte* RuntimeErrorWhat(std.runtime_error* h)
    {
        return StringCStr((std.String*)((nint)h + 12));
    }

    /// <summary>
    /// Moves the 4-byte value into h and zeroes the source, so exactly one of the two objects holds
    /// it afterwards.
    /// </summary>
    public static std._Timevec* TimevecConstruct(std._Timevec* h, std._Timevec* right)
    {
        *(int*)h = *(int*)right;
        *(int*)right = 0;
        return h;
    }

    /// <summary>
    /// Same transfer as TimevecConstruct: h receives the value and right is left holding 0.
    /// </summary>
    public static std._Timevec* TimevecAssign(std._Timevec* h, std._Timevec* right)
    {
        *(int*)h = *(int*)right;
        *(int*)right = 0;
        return h;
    }

    /// <summary>
    /// Both locales end up sharing one implementation pointer; LocaleIncrementReference is called
    /// on it so the count includes the new holder.
    /// </summary>
    public static std.locale* LocaleConstruct(std.locale* h, std.locale* right)
    {
        int impl = *(int*)right;
        *(int*)h = impl;
        LocaleIncrementReference(impl);
        return h;
    }

    /// <summary>
    /// UIntVector uses the same layout as PenVector: first at +4, last used at +8, end of storage
    /// at +12.
    /// </summary>
    public static std.UIntIterator* UIntVectorBegin(std.UIntVector* h, std.UIntIterator* iter)
    {
        *(int*)iter = *(int*)((nint)h + 4);
        return iter;
    }

    /// <summary>
    /// Example: first 0x2000 and last 0x2008 give 8 bytes &gt;&gt; 2 = 2 elements; a zero first
    /// slot reports 0.
    /// </summary>
    public static uint UIntVectorSize(std.UIntVector* h)
    {
        uint first = (uint)*(int*)((nint)h + 4);
        return (0 == first) ? 0 : (uint)(*(int*)((nint)h + 8) - (int)first >> 2);
    }

    /// <summary>
    /// Same limit as PenVectorMaxSize, keeping byte counts within 32 bits.
    /// </summary>
    public static uint UIntVectorMaxSize(std.UIntVector* h)
    {
        return 0x3fffffff;
    }

    public static std.UIntAllocator* UIntAllocatorConstruct(std.UIntAllocator* h, std.UIntAllocator* other)
    {
        return h;
    }

    /// <summary>
    /// count &lt;&lt; 2 bytes, one per uint element; the where hint is ignored.
    /// </summary>
    public static uint* UIntAllocatorAllocate(std.UIntAllocator* h, uint count, void* where)
    {
        return (uint*)@new(count << 2);
    }

    /// <summary>
    /// The count is ignored; delete frees the whole array.
    /// </summary>
    public static void UIntAllocatorDeallocate(std.UIntAllocator* h, uint* ptr, uint count)
    {
        delete(ptr);
    }

    public static uint UIntAllocatorMaxSize(std.UIntAllocator* h)
    {
        return 0x3fffffff;
    }

    /// <summary>
    /// Mirrors PenVectorAllocate: the slots are cleared, 0 returns false, counts over 0x3fffffff go
    /// to UIntVectorLengthError, and size 2 yields an 8-byte block with first equal to last.
    /// </summary>
    public static bool UIntVectorAllocate(std.UIntVector* h, uint size)
    {
        *(int*)((nint)h + 4) = 0;
        *(int*)((nint)h + 8) = 0;
        *(int*)((nint)h + 12) = 0;
        if (0 == size)
            return false;
        else if (0x3fffffff < size) {
            UIntVectorLengthError(h);
        } else {
            uint bytes = size * 4u;
            int first = (int)@new(bytes);
            *(int*)((nint)h + 4) = first;
            *(int*)((nint)h + 8) = first;
            *(int*)((nint)h + 12) = (int)bytes + first;
        }
        return true;
    }

    public static void UIntVectorDestroyRange(std.UIntVector* h, uint* first, uint* last)
    {
    }

    /// <summary>
    /// Deletes the array when present and zeroes all three slots so a repeated call frees nothing.
    /// </summary>
    public static void UIntVectorTidy(std.UIntVector* h)
    {
        uint first = (uint)*(int*)((nint)h + 4);
        if (first != 0)
            delete((void*)first);
        *(int*)((nint)h + 4) = 0;
        *(int*)((nint)h + 8) = 0;
        *(int*)((nint)h + 12) = 0;
        return;
    }

    public static std.UIntVectorVal* UIntVectorValConstruct(std.UIntVectorVal* h, std.UIntAllocator* al)
    {
        return h;
    }

    /// <summary>
    /// Stores the element address as the iterator's only slot.
    /// </summary>
    public static std.UIntIterator* UIntIteratorConstruct(std.UIntIterator* h, uint* ptr)
    {
        *(int*)h = (int)ptr;
        return h;
    }

    /// <summary>
    /// Copies the slot at +8, one past the last used element.
    /// </summary>
    public static std.UIntIterator* UIntVectorEnd(std.UIntVector* h, std.UIntIterator* result)
    {
        *(int*)result = *(int*)((nint)h + 8);
        return result;
    }

    /// <summary>
    /// Same byte count as UIntAllocatorAllocate, count &lt;&lt; 2.
    /// </summary>
    public static uint* AllocateArray(uint count, uint* where)
    {
        return (uint*)@new(count << 2);
    }

    /// <summary>
    /// Passes the vector pointer as the allocator; the UIntAllocator members shown never read their
    /// h argument.
    /// </summary>
    public static uint* UIntVectorCopy(std.UIntVector* h, std.UIntIterator first, std.UIntIterator last, uint* ptr)
    {
        return UIntUninitializedCopy(first, last, ptr, (std.UIntAllocator*)h);
    }

    public static void DestroyRange(uint* first, uint* last, std.UIntAllocator* al)
    {
    }

    /// <summary>
    /// The iterators are passed by value; the default tag only selects the five-argument overload.
    /// </summary>
    public static uint* UIntUninitializedCopy(std.UIntIterator first, std.UIntIterator last, uint* dest, std.UIntAllocator* al)
    {
        return UIntUninitializedCopy(first, last, dest, al, default(std._Nonscalar_ptr_iterator_tag));
    }

    public static std._Nonscalar_ptr_iterator_tag PointerCategory(std.UIntIterator* first, uint** last)
    {
        return default(std._Nonscalar_ptr_iterator_tag);
    }

    public static std._Nonscalar_ptr_iterator_tag PointerCategory(uint** first, uint** last)
    {
        return default(std._Nonscalar_ptr_iterator_tag);
    }

    public static void DestroyRange(uint* first, uint* last, std.UIntAllocator* al, std._Nonscalar_ptr_iterator_tag tag)
    {
    }

    /// <summary>
    /// A null ptr is skipped; otherwise one 4-byte value is copied.
    /// </summary>
    public static void UIntAllocatorConstructAt(std.UIntAllocator* h, uint* ptr, uint* val)
    {
        if (ptr != null) {
            *(int*)ptr = *(int*)val;
        }
    }

    public static void UIntAllocatorDestroyAt(std.UIntAllocator* h, uint* ptr)
    {
    }

    /// <summary>
    /// Returns the element address held by the iterator, not the value.
    /// </summary>
    public static uint* UIntIteratorDeref(std.UIntIterator* h)
    {
        return (uint*)*(int*)h;
    }

    /// <summary>
    /// Moves forward by one 4-byte uint element.
    /// </summary>
    public static std.UIntIterator* UIntIteratorIncrement(std.UIntIterator* h)
    {
        *(int*)h = *(int*)h + 4;
        return h;
    }

    /// <summary>
    /// Compares the stored addresses only.
    /// </summary>
    public static bool UIntIteratorEqual(std.UIntIterator* lhs, std.UIntIterator* rhs)
    {
        return *(int*)lhs == *(int*)rhs;
    }

    public static bool UIntIteratorNotEqual(std.UIntIterator* lhs, std.UIntIterator* rhs)
    {
        return *(int*)lhs != *(int*)rhs;
    }

    /// <summary>
    /// Same null-guarded 4-byte copy as UIntAllocatorConstructAt, without an allocator argument.
    /// </summary>
    public static void ConstructAt(uint* ptr, uint* val)
    {
        if (ptr != null) {
            *(int*)ptr = *(int*)val;
        }
    }

    /// <summary>
    /// A uint element holds no resources, so there is nothing to release per element.
    /// </summary>
    public static void DestroyAt(uint* ptr)
    {
    }
}

using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

// The C++, Windows and pen-library types that Module works on, declared with the sizes of their
// 32-bit layouts: Module reaches their members through raw offsets, noted beside each type.

// The product's pen manager, a pal::CManager (+0 vtable, +4 manager handle, +8 notification
// handle as a pal::CHandle) followed by its pens, a std.PenVector at +16.
[StructLayout(LayoutKind.Sequential, Size = 32)]
[NativeCppClass]
internal struct LManager { }

// The product's pen, a pal::CPen.
[StructLayout(LayoutKind.Sequential, Size = 56)]
[NativeCppClass]
internal struct LPen { }

/// <summary>
/// Twelve bytes, the part that logic_error and runtime_error begin with. Their message follows at
/// +12.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 12)]
[NativeCppClass]
internal struct exception { }

[StructLayout(LayoutKind.Sequential, Size = 16)]
[NativeCppClass]
internal struct _s__ThrowInfo { }

/// <summary>
/// These window, instance and menu handle types are opaque. Module holds them only as pointers.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct HWND__ { }

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct HINSTANCE__ { }

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct HMENU__ { }

/// <summary>
/// Seven 4-byte fields, 28 bytes in the 32-bit layout. The message's point is split into ptX and
/// ptY.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
internal unsafe struct tagMSG
{
    public HWND__* hwnd;
    public uint message;
    public uint wParam;
    public int lParam;
    public uint time;
    public int ptX;
    public int ptY;
}

/// <summary>
/// wParam and lParam are 32 bits wide, to match tagMSG.
/// </summary>
internal unsafe delegate int WNDPROC(HWND__* window, uint message, uint wParam, int lParam);

[StructLayout(LayoutKind.Sequential)]
internal unsafe struct tagWNDCLASSA
{
    public uint style;
    /// <summary>
    /// A function pointer taken from a delegate stays valid only while that delegate is reachable.
    /// </summary>
    public IntPtr lpfnWndProc;
    public int cbClsExtra;
    public int cbWndExtra;
    public HINSTANCE__* hInstance;
    public void* hIcon;
    public void* hCursor;
    public void* hbrBackground;
    public sbyte* lpszMenuName;
    public sbyte* lpszClassName;
}

/// <summary>
/// Its address comes from the library through BufferPtr. _PAL_REQUEST is reached the same way
/// through RequestPtr.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct _PAL_BUFFER { }

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct _PAL_REQUEST { }

// A driver notification: what happened, and its two parameters (for a pen, its handle first).
[StructLayout(LayoutKind.Sequential)]
internal struct _PAL_EVENT
{
    /// <summary>
    /// Compared against the library's notification codes.
    /// </summary>
    public uint notif;
    public uint wparam;
    public uint lparam;
}

namespace pal
{
    // +0 vtable, +4 the PAL handle.
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    [NativeCppClass]
    internal struct CHandle { }

    /// <summary>
    /// CPen holds one at +16.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    [NativeCppClass]
    internal struct CId { }

    /// <summary>
    /// The same size as CHandle. CPen begins with one, with the pen's handle at +4.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    [NativeCppClass]
    internal struct CSingleInstanceHandle { }

    // A CHandle, then the data behind it at +8.
    [StructLayout(LayoutKind.Sequential, Size = 12)]
    [NativeCppClass]
    internal struct CBuffer { }

    [StructLayout(LayoutKind.Sequential, Size = 12)]
    [NativeCppClass]
    internal struct CRequest { }

    [StructLayout(LayoutKind.Sequential, Size = 12)]
    [NativeCppClass]
    internal struct CEvent { }

    [StructLayout(LayoutKind.Sequential, Size = 8)]
    [NativeCppClass]
    internal struct CImage { }

    // A CSingleInstanceHandle (the pen's handle at +4), its CId at +16, open at +52.
    [StructLayout(LayoutKind.Sequential, Size = 56)]
    [NativeCppClass]
    internal struct CPen { }

    /// <summary>
    /// The first 16 bytes of LManager. The pens follow it at +16.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    [NativeCppClass]
    internal struct CManager { }

    // The notifier's window at +0.
    [StructLayout(LayoutKind.Sequential, Size = 4)]
    [NativeCppClass]
    internal struct CEventNotifier { }

    // The error code at +0.
    [StructLayout(LayoutKind.Sequential, Size = 4)]
    [NativeCppClass]
    internal struct CException { }
}

namespace std
{
    // Iterators hold their pointer at +0.
    [StructLayout(LayoutKind.Sequential, Size = 4)]
    [NativeCppClass]
    internal struct UIntConstIterator { }

    // The string: characters or their pointer at +4, size at +20, capacity at +24.
    [StructLayout(LayoutKind.Sequential, Size = 28)]
    [NativeCppClass]
    internal struct String { }

    /// <summary>
    /// Each iterator is a single 32-bit pointer.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 4)]
    [NativeCppClass]
    internal struct StringIterator { }

    /// <summary>
    /// Empty C++ classes such as allocators and tags still occupy one byte.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 1)]
    [NativeCppClass]
    internal struct CharAllocator { }

    [StructLayout(LayoutKind.Sequential, Size = 1)]
    [NativeCppClass]
    internal struct StringVal { }

    [StructLayout(LayoutKind.Sequential, Size = 4)]
    [NativeCppClass]
    internal struct PenConstIterator { }

    [StructLayout(LayoutKind.Sequential, Size = 4)]
    [NativeCppClass]
    internal struct PenIterator { }

    [StructLayout(LayoutKind.Sequential, Size = 1)]
    [NativeCppClass]
    internal struct PenAllocator { }

    // The vectors of LPen* and uint: first, last and end at +4, +8, +12.
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    [NativeCppClass]
    internal struct PenVector { }

    [StructLayout(LayoutKind.Sequential, Size = 1)]
    [NativeCppClass]
    internal struct PenVectorVal { }

    [StructLayout(LayoutKind.Sequential, Size = 1)]
    [NativeCppClass]
    internal struct t { }

    [StructLayout(LayoutKind.Sequential, Size = 4)]
    [NativeCppClass]
    internal struct UIntIterator { }

    [StructLayout(LayoutKind.Sequential, Size = 1)]
    [NativeCppClass]
    internal struct UIntAllocator { }

    /// <summary>
    /// Laid out like PenVector: first, last and end at +4, +8 and +12.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    [NativeCppClass]
    internal struct UIntVector { }

    [StructLayout(LayoutKind.Sequential, Size = 1)]
    [NativeCppClass]
    internal struct UIntVectorVal { }

    /// <summary>
    /// Constructed and destroyed around the locale reference count.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 4)]
    [NativeCppClass]
    internal struct _Lockit { }

    /// <summary>
    /// It only selects an overload. Its byte carries nothing.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 1)]
    [NativeCppClass]
    internal struct _Nonscalar_ptr_iterator_tag { }

    [StructLayout(LayoutKind.Sequential, Size = 1)]
    [NativeCppClass]
    internal struct _String_base { }

    // An exception (12 bytes), then its message, a std.String at +12.
    [StructLayout(LayoutKind.Sequential, Size = 40)]
    [NativeCppClass]
    internal struct logic_error { }

    /// <summary>
    /// The same 40-byte layout as logic_error.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 40)]
    [NativeCppClass]
    internal struct runtime_error { }

    [StructLayout(LayoutKind.Sequential, Size = 4)]
    [NativeCppClass]
    internal struct _Timevec { }

    // The implementation pointer at +0; the implementation counts its references at +4.
    [StructLayout(LayoutKind.Sequential, Size = 4)]
    [NativeCppClass]
    internal struct locale { }
}

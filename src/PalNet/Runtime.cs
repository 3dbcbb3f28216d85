/*
 * Provides the low-level pieces Module builds on: PAL handle wrappers that close or duplicate and
 * then store the result at +4, and lookups of the data behind buffer, request and event handles.
 * The string routines keep size at +20, capacity at +24 and a terminating zero after the last
 * character; each one checks lengths, reserves room, moves characters and then terminates. It also
 * includes vector fill and copy helpers and a locked locale reference count.
 */
using System;
using System.Runtime.InteropServices;

// The C++ runtime's members that Module calls, and pal::CHandle's: strings and vectors in the
// 32-bit layouts of Types.cs, handles closed and duplicated through the pen's library.
unsafe partial class Module {
    public static void HandleClose(pal.CHandle* h)
    {
        void* handle = HandleValue(h);
        // An empty handle is skipped. The slot is zeroed after closing, so a second close does
        // nothing.
        if (handle != null) {
            PAL_CloseHandle(handle);
            *(int*)((nint)h + 4) = 0;
        }
    }

    public static pal.CHandle* HandleAssign(pal.CHandle* h, pal.CHandle* other)
    {
        // Self-assignment is skipped because closing h first would also close the handle about to
        // be duplicated; otherwise each wrapper ends up owning its own handle.
        if (h != other) {
            void* duplicate = null;
            HandleClose(h);
            PAL_DuplicateHandle(HandleValue(other), &duplicate);
            *(int*)((nint)h + 4) = (int)duplicate;
        }
        return h;
    }

    public static _PAL_BUFFER* BufferPtr(int buffer)
    {
        // data starts out null, so if the call leaves it unset, the caller gets null.
        _PAL_BUFFER* data = null;
        PAL_BufferPtr((void*)buffer, &data);
        return data;
    }

    public static _PAL_REQUEST* RequestPtr(int request)
    {
        _PAL_REQUEST* data = null;
        PAL_RequestPtr((void*)request, &data);
        return data;
    }

    public static _PAL_EVENT* EventPtr(int evt)
    {
        _PAL_EVENT* data = null;
        PAL_EventPtr((void*)evt, &data);
        return data;
    }

    // Makes room for newsize characters, keeping those the string has.
    public static void StringReserve(std.String* h, uint newsize)
    {
        uint size = StringSize(h);
        // The buffer only grows, and only past the capacity. It gets newsize + 1 bytes so the
        // terminator fits, and size + 1 characters are moved so the terminator comes along.
        if (newsize > (uint)*(int*)((nint)h + 24)) {
            sbyte* ptr = AllocateArray(newsize + 1, (sbyte*)null);
            CharMove(ptr, StringPtr(h), size + 1);
            StringTidy(h, true);
            *(int*)((nint)h + 4) = (int)ptr;
            *(int*)((nint)h + 20) = (int)size;
            *(int*)((nint)h + 24) = (int)newsize;
        }
    }

    public static void StringEos(std.String* h, uint newsize)
    {
        *(int*)((nint)h + 20) = (int)newsize;
        // Callers reserve first, so index newsize is within the buffer.
        StringPtr(h)[newsize] = 0;
    }

    public static std.String* StringAssign(std.String* h, sbyte* ptr, uint count)
    {
        if (StringMaxSize(h) < count)
            StringBaseLengthError((std._String_base*)h);
        StringReserve(h, count);
        CharMove(StringPtr(h), ptr, count);
        StringEos(h, count);
        return h;
    }

    public static std.String* StringAssign(std.String* h, std.String* right, uint off, uint count)
    {
        uint size = StringSize(right);
        // An off beyond the size is an error, while off equal to size gives an empty result. The
        // count is clamped to what remains: with size 10, off 4 and count 100, 6 characters are
        // taken.
        if (size < off)
            StringBaseRangeError((std._String_base*)h);
        if (size - off < count)
            count = size - off;
        return StringAssign(h, StringPtr(right) + off, count);
    }

    public static std.String* StringErase(std.String* h, uint off, uint count)
    {
        uint size = StringSize(h);
        if (size < off)
            StringBaseRangeError((std._String_base*)h);
        if (size - off < count)
            count = size - off;
        // The tail is shifted left over the erased span. For example, with size 10, off 2 and
        // count 3, 5 characters move from 5 to 2 and the size becomes 7.
        if (count != 0) {
            sbyte* ptr = StringPtr(h);
            CharMove(ptr + off, ptr + off + count, size - off - count);
            StringEos(h, size - count);
        }
        return h;
    }

    public static std.String* StringAppend(std.String* h, uint count, sbyte ch)
    {
        uint size = StringSize(h);
        // This rejects an append where size + count would reach the maximum. It is written as a
        // subtraction so the sum is never computed and cannot overflow.
        if (StringMaxSize(h) - size <= count)
            StringBaseLengthError((std._String_base*)h);
        StringReserve(h, size + count);
        sbyte* ptr = StringPtr(h);
        for (uint i = 0; i < count; i++) {
            ptr[size + i] = ch;
        }
        StringEos(h, size + count);
        return h;
    }

    // vector<T>::_Xlen: a C++ length_error reaches managed callers as an SEHException.
    public static void PenVectorLengthError(std.PenVector* h)
    {
        throw new SEHException("vector<T> too long");
    }

    public static void UIntVectorLengthError(std.UIntVector* h)
    {
        throw new SEHException("vector<T> too long");
    }

    public static void PenUninitializedFill(LPen** first, uint count, LPen** val, std.PenAllocator* al, std._Nonscalar_ptr_iterator_tag tag)
    {
        for (; count != 0; count--) {
            PenAllocatorConstructAt(al, first, val);
            first = (LPen**)((nint)first + 4);
        }
    }

    public static uint* UIntUninitializedCopy(std.UIntIterator first, std.UIntIterator last, uint* dest, std.UIntAllocator* al, std._Nonscalar_ptr_iterator_tag tag)
    {
        for (; UIntIteratorNotEqual(&first, &last); UIntIteratorIncrement(&first)) {
            UIntAllocatorConstructAt(al, dest, UIntIteratorDeref(&first));
            dest++;
        }
        return dest;
    }

    public static void LocaleIncrementReference(int impl)
    {
        std._Lockit lockit;
        LockitConstruct(&lockit, 0);
        // The count saturates: once it reaches uint.MaxValue, it stays there. The lock is held
        // across the read and the increment.
        if ((uint)*(int*)((nint)impl + 4) < uint.MaxValue) {
            *(int*)((nint)impl + 4) += 1;
        }
        LockitDestruct(&lockit);
    }
}

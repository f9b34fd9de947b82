using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Windows.Win32;

/// <summary>
/// An inline array of 260 <see cref="char"/> values.
/// </summary>
/// <remarks>
/// Implicitly converts from <see cref="string"/> and <see cref="ReadOnlySpan{T}"/>.
/// </remarks>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
public unsafe struct __char_260
{
    /// <summary>Gets the length of the inline array.</summary>
    /// <value>It always returns the same value as <see cref="SpanLength"/>.</value>
    public readonly int Length
    {
        get => SpanLength;
    }

    /// <inheritdoc cref="Length"/>
    private const int SpanLength = 260;

    /// <summary>The inline array value.</summary>
    public fixed char Value[260];

    /// <summary>Determines whether the specified object is equal to the current object.</summary>
    public readonly bool Equals(ReadOnlySpan<char> value)
    {
        // Value is pinned so a span can be laid over the inline storage; the pointer is not used
        // once this block ends.
        fixed (char* pThis = Value)
        {
            var span = new ReadOnlySpan<char>(pThis, SpanLength);
            // An argument exactly as long as the buffer is compared in full, nulls included; any
            // other length is compared only with the text before the first null, so "abc" matches
            // a buffer holding 'a','b','c','\0' followed by anything.
            return value.Length == SpanLength
                ? span.SequenceEqual(value)
                : span.SliceAtNull().SequenceEqual(value);
        }
    }

    /// <inheritdoc cref="Equals(ReadOnlySpan{char})"/>
    public readonly bool Equals(string value) => Equals(value.AsSpan());

    /// <inheritdoc cref="ReadOnlySpan{T}.CopyTo(Span{T})"/>
    public readonly void CopyTo(Span<char> target, int length = SpanLength)
    {
        // Throws when length is above 260 or negative, and when target is shorter than length.
        fixed (char* pThis = Value)
            new ReadOnlySpan<char>(pThis, SpanLength).Slice(0, length).CopyTo(target);
    }

    /// <inheritdoc cref="object.ToString"/>
    public readonly override string ToString()
    {
        fixed (char* pThis = Value)
        {
            var span = new ReadOnlySpan<char>(pThis, SpanLength);
            // With no null anywhere, all 260 characters become the string.
            return span.SliceAtNull().ToString();
        }
    }

    /// <inheritdoc cref="MemoryExtensions.AsSpan(string)"/>
    public static implicit operator __char_260(string value) => value.AsSpan();

    /// <summary>Copies the value of a <see cref="ReadOnlySpan{T}"/> to a <see cref="__char_260"/>.</summary>
    public static implicit operator __char_260(ReadOnlySpan<char> value)
    {
        __char_260 retVal;
        // Skipping zero-initialisation is only sound because the copy and the Clear below together
        // write every one of the 260 slots.
        Unsafe.SkipInit(out retVal);
        var target = new Span<char>(retVal.Value, SpanLength);
        // Throws when value is longer than 260, so oversized text is rejected rather than cut
        // short.
        value.CopyTo(target);
        var valueLength = value.Length;
        // Pads the tail with nulls, which ToString and Equals rely on as the terminator; copying 5
        // characters clears slots 5 to 259.
        target.Slice(valueLength, SpanLength - valueLength).Clear();
        return retVal;
    }

    /// <inheritdoc cref="ReadOnlySpan{T}.ToArray"/>
    public readonly char[] ToArray(int length = SpanLength)
    {
        fixed (char* pThis = Value)
            return new ReadOnlySpan<char>(pThis, SpanLength).Slice(0, length).ToArray();
    }

    /// <inheritdoc cref="ToString()"/>
    public readonly string ToString(int length)
    {
        // Ignores nulls, so the string may hold embedded or trailing '\0' characters.
        fixed (char* pThis = Value)
            return new ReadOnlySpan<char>(pThis, SpanLength).Slice(0, length).ToString();
    }
}

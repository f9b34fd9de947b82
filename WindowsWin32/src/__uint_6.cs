using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Windows.Win32;

/// <summary>
/// An inline array of 6 <see cref="uint"/> values.
/// </summary>
/// <remarks>
/// Implicitly converts from <see cref="ReadOnlySpan{T}"/>.
/// </remarks>
[StructLayout(LayoutKind.Sequential)]
public unsafe struct __uint_6
{
    /// <summary>Gets the length of the inline array.</summary>
    /// <value>It always returns the same value as <see cref="SpanLength"/>.</value>
    public readonly int Length
    {
        get => SpanLength;
    }

    /// <inheritdoc cref="Length"/>
    private const int SpanLength = 6;

    /// <summary>The inline array value.</summary>
    public fixed uint Value[6];

    /// <summary>Determines whether the specified object is equal to the current object.</summary>
    public readonly bool Equals(ReadOnlySpan<uint> value)
    {
        // Compares all 6 elements, so a span of any other length is never equal.
        fixed (uint* pThis = Value)
            return new ReadOnlySpan<uint>(pThis, SpanLength).SequenceEqual(value);
    }

    /// <inheritdoc cref="ReadOnlySpan{T}.CopyTo(Span{T})"/>
    public readonly void CopyTo(Span<uint> target, int length = SpanLength)
    {
        // Throws when length is above 6 or negative, and when target is shorter than length.
        fixed (uint* pThis = Value)
            new ReadOnlySpan<uint>(pThis, SpanLength).Slice(0, length).CopyTo(target);
    }

    /// <summary>Copies the value of a <see cref="ReadOnlySpan{T}"/> to a <see cref="__uint_6"/>.</summary>
    public static implicit operator __uint_6(ReadOnlySpan<uint> value)
    {
        __uint_6 retVal;
        // Skipping zero-initialisation is only sound because the copy and the Clear below together
        // write all 6 elements.
        Unsafe.SkipInit(out retVal);
        var target = new Span<uint>(retVal.Value, SpanLength);
        // Throws when value holds more than 6 elements.
        value.CopyTo(target);
        var valueLength = value.Length;
        // Unfilled elements become 0; copying 4 values clears elements 4 and 5.
        target.Slice(valueLength, SpanLength - valueLength).Clear();
        return retVal;
    }

    /// <inheritdoc cref="ReadOnlySpan{T}.ToArray"/>
    public readonly uint[] ToArray(int length = SpanLength)
    {
        fixed (uint* pThis = Value)
            return new ReadOnlySpan<uint>(pThis, SpanLength).Slice(0, length).ToArray();
    }
}

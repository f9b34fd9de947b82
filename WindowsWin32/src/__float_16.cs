using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Windows.Win32;

/// <summary>
/// An inline array of 16 <see cref="float"/> values.
/// </summary>
/// <remarks>
/// Implicitly converts from <see cref="ReadOnlySpan{T}"/>.
/// </remarks>
[StructLayout(LayoutKind.Sequential)]
public unsafe struct __float_16
{
    /// <summary>Gets the length of the inline array.</summary>
    /// <value>It always returns the same value as <see cref="SpanLength"/>.</value>
    public readonly int Length
    {
        get => SpanLength;
    }

    /// <inheritdoc cref="Length"/>
    private const int SpanLength = 16;

    /// <summary>The inline array value.</summary>
    public fixed float Value[16];

    /// <summary>Determines whether the specified object is equal to the current object.</summary>
    public readonly bool Equals(ReadOnlySpan<float> value)
    {
        // Compares all 16 elements with no null cut, so a span of any other length is never equal.
        fixed (float* pThis = Value)
            return new ReadOnlySpan<float>(pThis, SpanLength).SequenceEqual(value);
    }

    /// <inheritdoc cref="ReadOnlySpan{T}.CopyTo(Span{T})"/>
    public readonly void CopyTo(Span<float> target, int length = SpanLength)
    {
        // Throws when length is above 16 or negative, and when target is shorter than length.
        fixed (float* pThis = Value)
            new ReadOnlySpan<float>(pThis, SpanLength).Slice(0, length).CopyTo(target);
    }

    /// <summary>Copies the value of a <see cref="ReadOnlySpan{T}"/> to a <see cref="__float_16"/>.</summary>
    public static implicit operator __float_16(ReadOnlySpan<float> value)
    {
        __float_16 retVal;
        // Skipping zero-initialisation is only sound because the copy and the Clear below together
        // write all 16 elements.
        Unsafe.SkipInit(out retVal);
        var target = new Span<float>(retVal.Value, SpanLength);
        // Throws when value holds more than 16 elements.
        value.CopyTo(target);
        var valueLength = value.Length;
        // Unfilled elements become 0; copying 10 values clears elements 10 to 15.
        target.Slice(valueLength, SpanLength - valueLength).Clear();
        return retVal;
    }

    /// <inheritdoc cref="ReadOnlySpan{T}.ToArray"/>
    public readonly float[] ToArray(int length = SpanLength)
    {
        fixed (float* pThis = Value)
            return new ReadOnlySpan<float>(pThis, SpanLength).Slice(0, length).ToArray();
    }
}

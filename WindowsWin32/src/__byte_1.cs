/*
 * Wraps a one-byte inline buffer as a value type that can be copied out, compared and built from a
 * span. Every member pins Value with fixed and views it as a span of exactly SpanLength bytes.
 */
#pragma warning disable CS0649, CS0169, CA1823, CA2211 // Never assigned, is unused, etc.

using System;
using System.Runtime.CompilerServices;

namespace Windows.Win32;

public unsafe struct __byte_1
{
    private const int SpanLength = 1;
    public fixed byte Value[1];
    public readonly int Length => SpanLength;
    /// <summary>
    /// Throws if length is negative or above one, or if target is shorter than length.
    /// </summary>
    public readonly unsafe void CopyTo(Span<byte> target, int length = SpanLength)
    {
        fixed (byte* value = Value)
        {
            new ReadOnlySpan<byte>(value, SpanLength).Slice(0, length).CopyTo(target);
        }
    }
    public readonly byte[] ToArray(int length = SpanLength)
    {
        fixed (byte* value = Value)
        {
            return new ReadOnlySpan<byte>(value, SpanLength).Slice(0, length).ToArray();
        }
    }
    public readonly bool Equals(ReadOnlySpan<byte> value)
    {
        fixed (byte* span = Value)
        {
            return new ReadOnlySpan<byte>(span, SpanLength).SequenceEqual(value);
        }
    }
    public static implicit operator __byte_1(ReadOnlySpan<byte> value)
    {
        // SkipInit leaves the byte unset, so the Clear below must zero anything the input does not
        // cover; an empty span gives 0, and a longer span throws at CopyTo.
        Unsafe.SkipInit(out __byte_1 result);
        Span<byte> span = new Span<byte>(result.Value, SpanLength);
        value.CopyTo(span);
        int length = value.Length;
        span.Slice(length, SpanLength - length).Clear();
        return result;
    }
}

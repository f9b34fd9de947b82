/*
 * Holds 32 bytes inline in a struct, with span-based copy-out, comparison and conversion from
 * spans; each member pins Value and wraps exactly SpanLength bytes.
 */
#pragma warning disable CS0649, CS0169, CA1823, CA2211 // Never assigned, is unused, etc.

using System;
using System.Runtime.CompilerServices;

namespace Windows.Win32;

public unsafe struct __byte_32
{
    private const int SpanLength = 32;
    public fixed byte Value[32];
    public readonly int Length => SpanLength;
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
    /// <summary>
    /// SequenceEqual also compares lengths, so only a 32-byte input can ever match.
    /// </summary>
    public readonly bool Equals(ReadOnlySpan<byte> value)
    {
        fixed (byte* span = Value)
        {
            return new ReadOnlySpan<byte>(span, SpanLength).SequenceEqual(value);
        }
    }
    public static implicit operator __byte_32(ReadOnlySpan<byte> value)
    {
        Unsafe.SkipInit(out __byte_32 result);
        Span<byte> span = new Span<byte>(result.Value, SpanLength);
        value.CopyTo(span);
        int length = value.Length;
        // Zeroes the tail the input left, because SkipInit skipped initialization; a 5-byte input
        // clears indexes 5 through 31, 27 bytes. Inputs over 32 bytes throw at CopyTo.
        span.Slice(length, SpanLength - length).Clear();
        return result;
    }
}

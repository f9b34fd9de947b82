/*
 * Keeps an 80-character UTF-16 field inline and moves text in and out of it. Assigning from a
 * string or span copies it and clears the rest. Reads either return a given prefix or use
 * SliceAtNull. Equality compares the whole buffer for 80-char inputs and that slice otherwise.
 * Each member pins Value and spans SpanLength chars.
 */
#pragma warning disable CS0649, CS0169, CA1823, CA2211 // Never assigned, is unused, etc.

using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Windows.Win32;

/// <summary>
/// Sequential, Unicode layout places the 80 two-byte chars in the struct itself.
/// </summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
public unsafe struct __char_80
{
    private const int SpanLength = 80;
    public fixed char Value[80];
    public readonly int Length => SpanLength;
    public readonly unsafe void CopyTo(Span<char> target, int length = SpanLength)
    {
        fixed (char* value = Value)
        {
            new ReadOnlySpan<char>(value, SpanLength).Slice(0, length).CopyTo(target);
        }
    }
    public readonly char[] ToArray(int length = SpanLength)
    {
        fixed (char* value = Value)
        {
            return new ReadOnlySpan<char>(value, SpanLength).Slice(0, length).ToArray();
        }
    }
    public readonly bool Equals(ReadOnlySpan<char> value)
    {
        fixed (char* ptr = Value)
        {
            ReadOnlySpan<char> span = new ReadOnlySpan<char>(ptr, SpanLength);
            // An exactly 80-char input must match every slot, zeros included; any other length is
            // compared with what SliceAtNull returns.
            if (value.Length != SpanLength)
            {
                return span.SliceAtNull().SequenceEqual(value);
            }
            return span.SequenceEqual(value);
        }
    }
    /// <summary>
    /// AsSpan maps a null string to an empty span.
    /// </summary>
    public readonly bool Equals(string value) => Equals(value.AsSpan());
    /// <summary>
    /// Returns length chars as stored, embedded zeros included; a length above 80 throws.
    /// </summary>
    public readonly unsafe string ToString(int length)
    {
        fixed (char* value = Value)
        {
            return new ReadOnlySpan<char>(value, SpanLength).Slice(0, length).ToString();
        }
    }
    public override readonly unsafe string ToString()
    {
        fixed (char* value = Value)
        {
            return new ReadOnlySpan<char>(value, SpanLength).SliceAtNull().ToString();
        }
    }
    public static implicit operator __char_80(string value) => value.AsSpan();
    public static implicit operator __char_80(ReadOnlySpan<char> value)
    {
        Unsafe.SkipInit(out __char_80 result);
        Span<char> span = new Span<char>(result.Value, SpanLength);
        value.CopyTo(span);
        int length = value.Length;
        // For a 20-char input, slots 20 through 79 are cleared, as SkipInit left them unset. Input
        // over 80 chars throws at CopyTo.
        span.Slice(length, SpanLength - length).Clear();
        return result;
    }
}

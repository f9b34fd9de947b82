using System;

namespace Windows.Win32.Foundation;

/// <summary>Pointer to a null-terminated string of 16-bit Unicode characters.</summary>
public unsafe readonly struct PWSTR : IEquatable<PWSTR>
{
    public readonly char* Value;
    public PWSTR(char* value) => Value = value;
    public static implicit operator char*(PWSTR value) => value.Value;
    public static implicit operator PWSTR(char* value) => new PWSTR(value);
    /// <summary>Characters before the first null; 0 for a null pointer.</summary>
    public int Length => Value is null ? 0 : new ReadOnlySpan<char>(Value, int.MaxValue).IndexOf('\0');
    public bool Equals(PWSTR other) => Value == other.Value;
    public override bool Equals(object obj) => obj is PWSTR other && Equals(other);
    public override int GetHashCode() => ((nint)Value).GetHashCode();
}

using System;

namespace Windows.Win32.Foundation;

/// <summary>Pointer to a constant null-terminated string of 16-bit Unicode characters.</summary>
public unsafe readonly struct PCWSTR : IEquatable<PCWSTR>
{
    public readonly char* Value;
    public PCWSTR(char* value) => Value = value;
    public static implicit operator char*(PCWSTR value) => value.Value;
    public static implicit operator PCWSTR(char* value) => new PCWSTR(value);
    public bool Equals(PCWSTR other) => Value == other.Value;
    public override bool Equals(object obj) => obj is PCWSTR other && Equals(other);
    public override int GetHashCode() => ((nint)Value).GetHashCode();
}

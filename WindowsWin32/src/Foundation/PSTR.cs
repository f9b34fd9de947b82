using System;

namespace Windows.Win32.Foundation;

/// <summary>Pointer to a null-terminated string of 8-bit characters.</summary>
public unsafe readonly struct PSTR : IEquatable<PSTR>
{
    public readonly byte* Value;
    public PSTR(byte* value) => Value = value;
    public static implicit operator byte*(PSTR value) => value.Value;
    public static implicit operator PSTR(byte* value) => new PSTR(value);
    public bool Equals(PSTR other) => Value == other.Value;
    public override bool Equals(object obj) => obj is PSTR other && Equals(other);
    public override int GetHashCode() => ((nint)Value).GetHashCode();
}

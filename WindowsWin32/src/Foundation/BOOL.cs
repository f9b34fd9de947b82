using System;
using System.Diagnostics;

namespace Windows.Win32.Foundation;

/// <summary>Win32 32-bit boolean: zero is false, any other value is true.</summary>
[DebuggerDisplay("{" + nameof(Value) + "}")]
public readonly struct BOOL : IEquatable<BOOL>
{
    public readonly int Value;
    public BOOL(bool value) => Value = value ? 1 : 0;
    public BOOL(int value) => Value = value;
    public static implicit operator bool(BOOL value) => value.Value != 0;
    public static implicit operator BOOL(bool value) => new BOOL(value);
    public static explicit operator BOOL(int value) => new BOOL(value);
    public bool Equals(BOOL other) => Value == other.Value;
    public override bool Equals(object obj) => obj is BOOL other && Equals(other);
    public override int GetHashCode() => Value.GetHashCode();
    public static bool operator ==(BOOL left, BOOL right) => left.Value == right.Value;
    public static bool operator !=(BOOL left, BOOL right) => !(left == right);
}

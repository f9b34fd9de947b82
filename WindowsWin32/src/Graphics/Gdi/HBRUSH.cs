using System;
using System.Diagnostics;

namespace Windows.Win32.Graphics.Gdi;

/// <summary>Handle to a brush.</summary>
[DebuggerDisplay("{" + nameof(Value) + "}")]
public readonly struct HBRUSH : IEquatable<HBRUSH>
{
    public readonly nint Value;
    public HBRUSH(nint value) => Value = value;
    public static HBRUSH Null => default;
    public bool IsNull => Value == default;
    public static implicit operator nint(HBRUSH value) => value.Value;
    public static explicit operator HBRUSH(nint value) => new HBRUSH(value);
    public bool Equals(HBRUSH other) => Value == other.Value;
    public override bool Equals(object obj) => obj is HBRUSH other && Equals(other);
    public override int GetHashCode() => Value.GetHashCode();
    public override string ToString() => $"0x{Value:x}";
    public static bool operator ==(HBRUSH left, HBRUSH right) => left.Value == right.Value;
    public static bool operator !=(HBRUSH left, HBRUSH right) => !(left == right);
}

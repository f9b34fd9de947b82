using System;
using System.Diagnostics;

namespace Windows.Win32.Graphics.Gdi;

/// <summary>Handle to a device context.</summary>
[DebuggerDisplay("{" + nameof(Value) + "}")]
public readonly struct HDC : IEquatable<HDC>
{
    public readonly nint Value;
    public HDC(nint value) => Value = value;
    public static HDC Null => default;
    public bool IsNull => Value == default;
    public static implicit operator nint(HDC value) => value.Value;
    public static explicit operator HDC(nint value) => new HDC(value);
    public bool Equals(HDC other) => Value == other.Value;
    public override bool Equals(object obj) => obj is HDC other && Equals(other);
    public override int GetHashCode() => Value.GetHashCode();
    public override string ToString() => $"0x{Value:x}";
    public static bool operator ==(HDC left, HDC right) => left.Value == right.Value;
    public static bool operator !=(HDC left, HDC right) => !(left == right);
}

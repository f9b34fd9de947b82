using System;
using System.Diagnostics;

namespace Windows.Win32.Graphics.Gdi;

/// <summary>Handle to a bitmap.</summary>
[DebuggerDisplay("{" + nameof(Value) + "}")]
public readonly struct HBITMAP : IEquatable<HBITMAP>
{
    public readonly nint Value;
    public HBITMAP(nint value) => Value = value;
    public static HBITMAP Null => default;
    public bool IsNull => Value == default;
    public static implicit operator nint(HBITMAP value) => value.Value;
    public static explicit operator HBITMAP(nint value) => new HBITMAP(value);
    public bool Equals(HBITMAP other) => Value == other.Value;
    public override bool Equals(object obj) => obj is HBITMAP other && Equals(other);
    public override int GetHashCode() => Value.GetHashCode();
    public override string ToString() => $"0x{Value:x}";
    public static bool operator ==(HBITMAP left, HBITMAP right) => left.Value == right.Value;
    public static bool operator !=(HBITMAP left, HBITMAP right) => !(left == right);
}

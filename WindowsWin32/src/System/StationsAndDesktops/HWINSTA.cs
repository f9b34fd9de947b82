using System;
using System.Diagnostics;

namespace Windows.Win32.System.StationsAndDesktops;

/// <summary>Handle to a window station.</summary>
[DebuggerDisplay("{" + nameof(Value) + "}")]
public readonly struct HWINSTA : IEquatable<HWINSTA>
{
    public readonly nint Value;
    public HWINSTA(nint value) => Value = value;
    public static HWINSTA Null => default;
    public bool IsNull => Value == default;
    public static implicit operator nint(HWINSTA value) => value.Value;
    public static explicit operator HWINSTA(nint value) => new HWINSTA(value);
    public bool Equals(HWINSTA other) => Value == other.Value;
    public override bool Equals(object obj) => obj is HWINSTA other && Equals(other);
    public override int GetHashCode() => Value.GetHashCode();
    public override string ToString() => $"0x{Value:x}";
    public static bool operator ==(HWINSTA left, HWINSTA right) => left.Value == right.Value;
    public static bool operator !=(HWINSTA left, HWINSTA right) => !(left == right);
}

using System;
using System.Diagnostics;

namespace Windows.Win32.Graphics.Gdi;

/// <summary>Handle to a display monitor.</summary>
[DebuggerDisplay("{" + nameof(Value) + "}")]
public readonly struct HMONITOR : IEquatable<HMONITOR>
{
    public readonly nint Value;
    public HMONITOR(nint value) => Value = value;
    public static HMONITOR Null => default;
    public bool IsNull => Value == default;
    public static implicit operator nint(HMONITOR value) => value.Value;
    public static explicit operator HMONITOR(nint value) => new HMONITOR(value);
    public bool Equals(HMONITOR other) => Value == other.Value;
    public override bool Equals(object obj) => obj is HMONITOR other && Equals(other);
    public override int GetHashCode() => Value.GetHashCode();
    public override string ToString() => $"0x{Value:x}";
    public static bool operator ==(HMONITOR left, HMONITOR right) => left.Value == right.Value;
    public static bool operator !=(HMONITOR left, HMONITOR right) => !(left == right);
}

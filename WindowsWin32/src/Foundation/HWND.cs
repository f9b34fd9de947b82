using System;
using System.Diagnostics;

namespace Windows.Win32.Foundation;

/// <summary>Handle to a window.</summary>
[DebuggerDisplay("{" + nameof(Value) + "}")]
public readonly struct HWND : IEquatable<HWND>
{
    public readonly nint Value;
    public HWND(nint value) => Value = value;
    public static HWND Null => default;
    public bool IsNull => Value == default;
    public static implicit operator nint(HWND value) => value.Value;
    public static explicit operator HWND(nint value) => new HWND(value);
    public bool Equals(HWND other) => Value == other.Value;
    public override bool Equals(object obj) => obj is HWND other && Equals(other);
    public override int GetHashCode() => Value.GetHashCode();
    public override string ToString() => $"0x{Value:x}";
    public static bool operator ==(HWND left, HWND right) => left.Value == right.Value;
    public static bool operator !=(HWND left, HWND right) => !(left == right);
}

using System;
using System.Diagnostics;

namespace Windows.Win32.UI.WindowsAndMessaging;

/// <summary>Handle to a menu.</summary>
[DebuggerDisplay("{" + nameof(Value) + "}")]
public readonly struct HMENU : IEquatable<HMENU>
{
    public readonly nint Value;
    public HMENU(nint value) => Value = value;
    public static HMENU Null => default;
    public bool IsNull => Value == default;
    public static implicit operator nint(HMENU value) => value.Value;
    public static explicit operator HMENU(nint value) => new HMENU(value);
    public bool Equals(HMENU other) => Value == other.Value;
    public override bool Equals(object obj) => obj is HMENU other && Equals(other);
    public override int GetHashCode() => Value.GetHashCode();
    public override string ToString() => $"0x{Value:x}";
    public static bool operator ==(HMENU left, HMENU right) => left.Value == right.Value;
    public static bool operator !=(HMENU left, HMENU right) => !(left == right);
}

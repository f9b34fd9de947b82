using System;
using System.Diagnostics;

namespace Windows.Win32.UI.WindowsAndMessaging;

/// <summary>Device notification handle.</summary>
[DebuggerDisplay("{" + nameof(Value) + "}")]
public readonly struct HDEVNOTIFY : IEquatable<HDEVNOTIFY>
{
    public readonly nint Value;
    public HDEVNOTIFY(nint value) => Value = value;
    public static HDEVNOTIFY Null => default;
    public bool IsNull => Value == default;
    public static implicit operator nint(HDEVNOTIFY value) => value.Value;
    public static explicit operator HDEVNOTIFY(nint value) => new HDEVNOTIFY(value);
    public bool Equals(HDEVNOTIFY other) => Value == other.Value;
    public override bool Equals(object obj) => obj is HDEVNOTIFY other && Equals(other);
    public override int GetHashCode() => Value.GetHashCode();
    public override string ToString() => $"0x{Value:x}";
    public static bool operator ==(HDEVNOTIFY left, HDEVNOTIFY right) => left.Value == right.Value;
    public static bool operator !=(HDEVNOTIFY left, HDEVNOTIFY right) => !(left == right);
}

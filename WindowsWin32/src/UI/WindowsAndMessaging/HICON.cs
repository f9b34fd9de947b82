using System;
using System.Diagnostics;

namespace Windows.Win32.UI.WindowsAndMessaging;

/// <summary>Handle to an icon.</summary>
[DebuggerDisplay("{" + nameof(Value) + "}")]
public readonly struct HICON : IEquatable<HICON>
{
    public readonly nint Value;
    public HICON(nint value) => Value = value;
    public static HICON Null => default;
    public bool IsNull => Value == default;
    public static implicit operator nint(HICON value) => value.Value;
    public static explicit operator HICON(nint value) => new HICON(value);
    public bool Equals(HICON other) => Value == other.Value;
    public override bool Equals(object obj) => obj is HICON other && Equals(other);
    public override int GetHashCode() => Value.GetHashCode();
    public override string ToString() => $"0x{Value:x}";
    public static bool operator ==(HICON left, HICON right) => left.Value == right.Value;
    public static bool operator !=(HICON left, HICON right) => !(left == right);
}

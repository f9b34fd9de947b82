using System;
using System.Diagnostics;

namespace Windows.Win32.UI.WindowsAndMessaging;

/// <summary>Handle to a hook procedure.</summary>
[DebuggerDisplay("{" + nameof(Value) + "}")]
public readonly struct HHOOK : IEquatable<HHOOK>
{
    public readonly nint Value;
    public HHOOK(nint value) => Value = value;
    public static HHOOK Null => default;
    public bool IsNull => Value == default;
    public static implicit operator nint(HHOOK value) => value.Value;
    public static explicit operator HHOOK(nint value) => new HHOOK(value);
    public bool Equals(HHOOK other) => Value == other.Value;
    public override bool Equals(object obj) => obj is HHOOK other && Equals(other);
    public override int GetHashCode() => Value.GetHashCode();
    public override string ToString() => $"0x{Value:x}";
    public static bool operator ==(HHOOK left, HHOOK right) => left.Value == right.Value;
    public static bool operator !=(HHOOK left, HHOOK right) => !(left == right);
}

using System;
using System.Diagnostics;

namespace Windows.Win32.UI.WindowsAndMessaging;

/// <summary>Handle to an accelerator table.</summary>
[DebuggerDisplay("{" + nameof(Value) + "}")]
public readonly struct HACCEL : IEquatable<HACCEL>
{
    public readonly nint Value;
    public HACCEL(nint value) => Value = value;
    public static HACCEL Null => default;
    public bool IsNull => Value == default;
    public static implicit operator nint(HACCEL value) => value.Value;
    public static explicit operator HACCEL(nint value) => new HACCEL(value);
    public bool Equals(HACCEL other) => Value == other.Value;
    public override bool Equals(object obj) => obj is HACCEL other && Equals(other);
    public override int GetHashCode() => Value.GetHashCode();
    public override string ToString() => $"0x{Value:x}";
    public static bool operator ==(HACCEL left, HACCEL right) => left.Value == right.Value;
    public static bool operator !=(HACCEL left, HACCEL right) => !(left == right);
}

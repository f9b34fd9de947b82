using System;
using System.Diagnostics;

namespace Windows.Win32.UI.WindowsAndMessaging;

/// <summary>Handle to a cursor.</summary>
[DebuggerDisplay("{" + nameof(Value) + "}")]
public readonly struct HCURSOR : IEquatable<HCURSOR>
{
    public readonly nint Value;
    public HCURSOR(nint value) => Value = value;
    public static HCURSOR Null => default;
    public bool IsNull => Value == default;
    public static implicit operator nint(HCURSOR value) => value.Value;
    public static explicit operator HCURSOR(nint value) => new HCURSOR(value);
    public bool Equals(HCURSOR other) => Value == other.Value;
    public override bool Equals(object obj) => obj is HCURSOR other && Equals(other);
    public override int GetHashCode() => Value.GetHashCode();
    public override string ToString() => $"0x{Value:x}";
    public static bool operator ==(HCURSOR left, HCURSOR right) => left.Value == right.Value;
    public static bool operator !=(HCURSOR left, HCURSOR right) => !(left == right);
}

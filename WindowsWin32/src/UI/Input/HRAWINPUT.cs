using System;
using System.Diagnostics;

namespace Windows.Win32.UI.Input;

/// <summary>Handle to raw input data.</summary>
[DebuggerDisplay("{" + nameof(Value) + "}")]
public readonly struct HRAWINPUT : IEquatable<HRAWINPUT>
{
    public readonly nint Value;
    public HRAWINPUT(nint value) => Value = value;
    public static HRAWINPUT Null => default;
    public bool IsNull => Value == default;
    public static implicit operator nint(HRAWINPUT value) => value.Value;
    public static explicit operator HRAWINPUT(nint value) => new HRAWINPUT(value);
    public bool Equals(HRAWINPUT other) => Value == other.Value;
    public override bool Equals(object obj) => obj is HRAWINPUT other && Equals(other);
    public override int GetHashCode() => Value.GetHashCode();
    public override string ToString() => $"0x{Value:x}";
    public static bool operator ==(HRAWINPUT left, HRAWINPUT right) => left.Value == right.Value;
    public static bool operator !=(HRAWINPUT left, HRAWINPUT right) => !(left == right);
}

using System;
using System.Diagnostics;

namespace Windows.Win32.UI.Input.Touch;

/// <summary>Handle to gesture information.</summary>
[DebuggerDisplay("{" + nameof(Value) + "}")]
public readonly struct HGESTUREINFO : IEquatable<HGESTUREINFO>
{
    public readonly nint Value;
    public HGESTUREINFO(nint value) => Value = value;
    public static HGESTUREINFO Null => default;
    public bool IsNull => Value == default;
    public static implicit operator nint(HGESTUREINFO value) => value.Value;
    public static explicit operator HGESTUREINFO(nint value) => new HGESTUREINFO(value);
    public bool Equals(HGESTUREINFO other) => Value == other.Value;
    public override bool Equals(object obj) => obj is HGESTUREINFO other && Equals(other);
    public override int GetHashCode() => Value.GetHashCode();
    public override string ToString() => $"0x{Value:x}";
    public static bool operator ==(HGESTUREINFO left, HGESTUREINFO right) => left.Value == right.Value;
    public static bool operator !=(HGESTUREINFO left, HGESTUREINFO right) => !(left == right);
}

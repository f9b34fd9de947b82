using System;
using System.Diagnostics;

namespace Windows.Win32.UI.TextServices;

/// <summary>Input locale identifier.</summary>
[DebuggerDisplay("{" + nameof(Value) + "}")]
public readonly struct HKL : IEquatable<HKL>
{
    public readonly nint Value;
    public HKL(nint value) => Value = value;
    public static HKL Null => default;
    public bool IsNull => Value == default;
    public static implicit operator nint(HKL value) => value.Value;
    public static explicit operator HKL(nint value) => new HKL(value);
    public bool Equals(HKL other) => Value == other.Value;
    public override bool Equals(object obj) => obj is HKL other && Equals(other);
    public override int GetHashCode() => Value.GetHashCode();
    public override string ToString() => $"0x{Value:x}";
    public static bool operator ==(HKL left, HKL right) => left.Value == right.Value;
    public static bool operator !=(HKL left, HKL right) => !(left == right);
}

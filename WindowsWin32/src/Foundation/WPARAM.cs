using System;
using System.Diagnostics;

namespace Windows.Win32.Foundation;

/// <summary>Message parameter (WPARAM).</summary>
[DebuggerDisplay("{" + nameof(Value) + "}")]
public readonly struct WPARAM : IEquatable<WPARAM>
{
    public readonly nuint Value;
    public WPARAM(nuint value) => Value = value;
    public static implicit operator nuint(WPARAM value) => value.Value;
    public static implicit operator WPARAM(nuint value) => new WPARAM(value);
    public bool Equals(WPARAM other) => Value == other.Value;
    public override bool Equals(object obj) => obj is WPARAM other && Equals(other);
    public override int GetHashCode() => Value.GetHashCode();
    public override string ToString() => $"0x{Value:x}";
    public static bool operator ==(WPARAM left, WPARAM right) => left.Value == right.Value;
    public static bool operator !=(WPARAM left, WPARAM right) => !(left == right);
}

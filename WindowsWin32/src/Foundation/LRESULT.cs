using System;
using System.Diagnostics;

namespace Windows.Win32.Foundation;

/// <summary>Result of message processing.</summary>
[DebuggerDisplay("{" + nameof(Value) + "}")]
public readonly struct LRESULT : IEquatable<LRESULT>
{
    public readonly nint Value;
    public LRESULT(nint value) => Value = value;
    public static implicit operator nint(LRESULT value) => value.Value;
    public static implicit operator LRESULT(nint value) => new LRESULT(value);
    public bool Equals(LRESULT other) => Value == other.Value;
    public override bool Equals(object obj) => obj is LRESULT other && Equals(other);
    public override int GetHashCode() => Value.GetHashCode();
    public override string ToString() => $"0x{Value:x}";
    public static bool operator ==(LRESULT left, LRESULT right) => left.Value == right.Value;
    public static bool operator !=(LRESULT left, LRESULT right) => !(left == right);
}

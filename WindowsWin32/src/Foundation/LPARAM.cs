using System;
using System.Diagnostics;

namespace Windows.Win32.Foundation;

/// <summary>Message parameter (LPARAM).</summary>
[DebuggerDisplay("{" + nameof(Value) + "}")]
public readonly struct LPARAM : IEquatable<LPARAM>
{
    public readonly nint Value;
    public LPARAM(nint value) => Value = value;
    public static implicit operator nint(LPARAM value) => value.Value;
    public static implicit operator LPARAM(nint value) => new LPARAM(value);
    public bool Equals(LPARAM other) => Value == other.Value;
    public override bool Equals(object obj) => obj is LPARAM other && Equals(other);
    public override int GetHashCode() => Value.GetHashCode();
    public override string ToString() => $"0x{Value:x}";
    public static bool operator ==(LPARAM left, LPARAM right) => left.Value == right.Value;
    public static bool operator !=(LPARAM left, LPARAM right) => !(left == right);
}

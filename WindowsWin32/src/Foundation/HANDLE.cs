using System;
using System.Diagnostics;

namespace Windows.Win32.Foundation;

/// <summary>Handle to an object.</summary>
[DebuggerDisplay("{" + nameof(Value) + "}")]
public readonly struct HANDLE : IEquatable<HANDLE>
{
    public readonly nint Value;
    public HANDLE(nint value) => Value = value;
    public static HANDLE Null => default;
    public bool IsNull => Value == default;
    public static implicit operator nint(HANDLE value) => value.Value;
    public static explicit operator HANDLE(nint value) => new HANDLE(value);
    public bool Equals(HANDLE other) => Value == other.Value;
    public override bool Equals(object obj) => obj is HANDLE other && Equals(other);
    public override int GetHashCode() => Value.GetHashCode();
    public override string ToString() => $"0x{Value:x}";
    public static bool operator ==(HANDLE left, HANDLE right) => left.Value == right.Value;
    public static bool operator !=(HANDLE left, HANDLE right) => !(left == right);
}

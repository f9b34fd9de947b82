using System;
using System.Diagnostics;

namespace Windows.Win32.Foundation;

/// <summary>Handle to a module instance.</summary>
[DebuggerDisplay("{" + nameof(Value) + "}")]
public readonly struct HINSTANCE : IEquatable<HINSTANCE>
{
    public readonly nint Value;
    public HINSTANCE(nint value) => Value = value;
    public static HINSTANCE Null => default;
    public bool IsNull => Value == default;
    public static implicit operator nint(HINSTANCE value) => value.Value;
    public static explicit operator HINSTANCE(nint value) => new HINSTANCE(value);
    public bool Equals(HINSTANCE other) => Value == other.Value;
    public override bool Equals(object obj) => obj is HINSTANCE other && Equals(other);
    public override int GetHashCode() => Value.GetHashCode();
    public override string ToString() => $"0x{Value:x}";
    public static bool operator ==(HINSTANCE left, HINSTANCE right) => left.Value == right.Value;
    public static bool operator !=(HINSTANCE left, HINSTANCE right) => !(left == right);
}

using System;
using System.Diagnostics;

namespace Windows.Win32.Foundation;

/// <summary>Handle to a loaded module.</summary>
[DebuggerDisplay("{" + nameof(Value) + "}")]
public readonly struct HMODULE : IEquatable<HMODULE>
{
    public readonly nint Value;
    public HMODULE(nint value) => Value = value;
    public static HMODULE Null => default;
    public bool IsNull => Value == default;
    public static implicit operator nint(HMODULE value) => value.Value;
    public static explicit operator HMODULE(nint value) => new HMODULE(value);
    public bool Equals(HMODULE other) => Value == other.Value;
    public override bool Equals(object obj) => obj is HMODULE other && Equals(other);
    public override int GetHashCode() => Value.GetHashCode();
    public override string ToString() => $"0x{Value:x}";
    public static bool operator ==(HMODULE left, HMODULE right) => left.Value == right.Value;
    public static bool operator !=(HMODULE left, HMODULE right) => !(left == right);
}

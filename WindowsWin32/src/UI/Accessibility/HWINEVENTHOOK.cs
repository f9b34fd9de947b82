using System;
using System.Diagnostics;

namespace Windows.Win32.UI.Accessibility;

/// <summary>Handle to an event hook.</summary>
[DebuggerDisplay("{" + nameof(Value) + "}")]
public readonly struct HWINEVENTHOOK : IEquatable<HWINEVENTHOOK>
{
    public readonly nint Value;
    public HWINEVENTHOOK(nint value) => Value = value;
    public static HWINEVENTHOOK Null => default;
    public bool IsNull => Value == default;
    public static implicit operator nint(HWINEVENTHOOK value) => value.Value;
    public static explicit operator HWINEVENTHOOK(nint value) => new HWINEVENTHOOK(value);
    public bool Equals(HWINEVENTHOOK other) => Value == other.Value;
    public override bool Equals(object obj) => obj is HWINEVENTHOOK other && Equals(other);
    public override int GetHashCode() => Value.GetHashCode();
    public override string ToString() => $"0x{Value:x}";
    public static bool operator ==(HWINEVENTHOOK left, HWINEVENTHOOK right) => left.Value == right.Value;
    public static bool operator !=(HWINEVENTHOOK left, HWINEVENTHOOK right) => !(left == right);
}

using System;
using System.Diagnostics;

namespace Windows.Win32.UI.Controls;

/// <summary>Handle to a synthetic pointer device.</summary>
[DebuggerDisplay("{" + nameof(Value) + "}")]
public readonly struct HSYNTHETICPOINTERDEVICE : IEquatable<HSYNTHETICPOINTERDEVICE>
{
    public readonly nint Value;
    public HSYNTHETICPOINTERDEVICE(nint value) => Value = value;
    public static HSYNTHETICPOINTERDEVICE Null => default;
    public bool IsNull => Value == default;
    public static implicit operator nint(HSYNTHETICPOINTERDEVICE value) => value.Value;
    public static explicit operator HSYNTHETICPOINTERDEVICE(nint value) => new HSYNTHETICPOINTERDEVICE(value);
    public bool Equals(HSYNTHETICPOINTERDEVICE other) => Value == other.Value;
    public override bool Equals(object obj) => obj is HSYNTHETICPOINTERDEVICE other && Equals(other);
    public override int GetHashCode() => Value.GetHashCode();
    public override string ToString() => $"0x{Value:x}";
    public static bool operator ==(HSYNTHETICPOINTERDEVICE left, HSYNTHETICPOINTERDEVICE right) => left.Value == right.Value;
    public static bool operator !=(HSYNTHETICPOINTERDEVICE left, HSYNTHETICPOINTERDEVICE right) => !(left == right);
}

using System;
using System.Diagnostics;

namespace Windows.Win32.UI.HiDpi;

/// <summary>DPI awareness context handle.</summary>
[DebuggerDisplay("{" + nameof(Value) + "}")]
public readonly struct DPI_AWARENESS_CONTEXT : IEquatable<DPI_AWARENESS_CONTEXT>
{
    public readonly nint Value;
    public DPI_AWARENESS_CONTEXT(nint value) => Value = value;
    public static DPI_AWARENESS_CONTEXT Null => default;
    public bool IsNull => Value == default;
    public static implicit operator nint(DPI_AWARENESS_CONTEXT value) => value.Value;
    public static explicit operator DPI_AWARENESS_CONTEXT(nint value) => new DPI_AWARENESS_CONTEXT(value);
    public bool Equals(DPI_AWARENESS_CONTEXT other) => Value == other.Value;
    public override bool Equals(object obj) => obj is DPI_AWARENESS_CONTEXT other && Equals(other);
    public override int GetHashCode() => Value.GetHashCode();
    public override string ToString() => $"0x{Value:x}";
    public static bool operator ==(DPI_AWARENESS_CONTEXT left, DPI_AWARENESS_CONTEXT right) => left.Value == right.Value;
    public static bool operator !=(DPI_AWARENESS_CONTEXT left, DPI_AWARENESS_CONTEXT right) => !(left == right);
}

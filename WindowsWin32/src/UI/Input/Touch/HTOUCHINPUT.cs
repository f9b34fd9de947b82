using System;
using System.Diagnostics;

namespace Windows.Win32.UI.Input.Touch;

/// <summary>Handle to touch input data.</summary>
[DebuggerDisplay("{" + nameof(Value) + "}")]
public readonly struct HTOUCHINPUT : IEquatable<HTOUCHINPUT>
{
    public readonly nint Value;
    public HTOUCHINPUT(nint value) => Value = value;
    public static HTOUCHINPUT Null => default;
    public bool IsNull => Value == default;
    public static implicit operator nint(HTOUCHINPUT value) => value.Value;
    public static explicit operator HTOUCHINPUT(nint value) => new HTOUCHINPUT(value);
    public bool Equals(HTOUCHINPUT other) => Value == other.Value;
    public override bool Equals(object obj) => obj is HTOUCHINPUT other && Equals(other);
    public override int GetHashCode() => Value.GetHashCode();
    public override string ToString() => $"0x{Value:x}";
    public static bool operator ==(HTOUCHINPUT left, HTOUCHINPUT right) => left.Value == right.Value;
    public static bool operator !=(HTOUCHINPUT left, HTOUCHINPUT right) => !(left == right);
}

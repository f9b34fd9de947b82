using System;
using System.CodeDom.Compiler;
using System.Diagnostics;

namespace Windows.Win32.System.DataExchange;

/// <summary>
/// DDE object handle.
/// </summary>
/// <remarks>
/// This type is exposed to P/Invoke methods as <see cref="nint"/>.<br/>
/// It can be implicitly cast from and to <see cref="nint"/>.
/// </remarks>
[DebuggerDisplay("{" + nameof(Value) + "}")]
[GeneratedCode("Microsoft.Windows.CsWin32", "0.3.49-beta+91f5c15987")]
public readonly struct HDDEDATA : IEquatable<HDDEDATA>
{
    /// <summary>
    /// The <see langword="nint"/> equivalent of the <see cref="HDDEDATA"/>
    /// </summary>
    public readonly nint Value;

    /// <summary>
    /// Allocates a new instance of the <see cref="HDDEDATA"/> struct.
    /// </summary>
    /// <param name="value">The <see cref="nint"/> value to wrap.</param>
    public HDDEDATA(nint value)
    {
        Value = value;
    }

    /// <summary>
    /// Allows for implicit conversion from <see cref="HDDEDATA"/> to nint
    /// </summary>
    /// <param name="value">The value to convert.</param>
    /// <returns>The converted <see cref="nint"/>.</returns>
    public static implicit operator nint(HDDEDATA value) => value.Value;

    /// <summary>
    /// Allows for explicit conversion from nint to <see cref="HDDEDATA"/>.
    /// </summary>
    /// <param name="value">The value to convert.</param>
    /// <returns>The converted <see cref="HDDEDATA"/>.</returns>
    public static explicit operator HDDEDATA(nint value) => new HDDEDATA(value);

    /// <summary>
    /// Compares two instances of the <see cref="HDDEDATA"/> struct for equality.
    /// </summary>
    /// <param name="other">The instance to compare to.</param>
    /// <returns><see langword="true"/> if the instances are equal; otherwise, <see langword="false"/>.</returns>
    public bool Equals(HDDEDATA other) => Value == other.Value;

    /// <inheritdoc />
    public override bool Equals(object? obj) => obj is HDDEDATA other && Equals(other);

    /// <inheritdoc />
    public override int GetHashCode() => Value.GetHashCode();

    /// <inheritdoc />
    public override string ToString() => $"0x{Value:x}";

    /// <summary>
    /// Compares two instances of the <see cref="HDDEDATA"/> struct for equality.
    /// </summary>
    /// <param name="left">The first instance to compare.</param>
    /// <param name="right">The second instance to compare.</param>
    /// <returns><see langword="true"/> if the instances are equal; otherwise, <see langword="false"/>.</returns>
    public static bool operator ==(HDDEDATA left, HDDEDATA right) => left.Value == right.Value;

    /// <summary>
    /// Compares two instances of the <see cref="HDDEDATA"/> struct for inequality.
    /// </summary>
    /// <param name="left">The first instance to compare.</param>
    /// <param name="right">The second instance to compare.</param>
    /// <returns><see langword="true"/> if the instances are not equal; otherwise, <see langword="false"/>.</returns>
    public static bool operator !=(HDDEDATA left, HDDEDATA right) => !(left == right);
}

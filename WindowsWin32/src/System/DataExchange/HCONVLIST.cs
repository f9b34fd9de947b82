using System;
using System.CodeDom.Compiler;
using System.Diagnostics;

namespace Windows.Win32.System.DataExchange;

/// <summary>
/// Conversation list handle.
/// </summary>
/// <remarks>
/// This type is exposed to P/Invoke methods as <see cref="nint"/>.<br/>
/// It can be implicitly cast from and to <see cref="nint"/>.
/// </remarks>
[DebuggerDisplay("{" + nameof(Value) + "}")]
[GeneratedCode("Microsoft.Windows.CsWin32", "0.3.49-beta+91f5c15987")]
public readonly struct HCONVLIST : IEquatable<HCONVLIST>
{
    /// <summary>
    /// The <see langword="nint"/> equivalent of the <see cref="HCONVLIST"/>
    /// </summary>
    public readonly nint Value;

    /// <summary>
    /// Allocates a new instance of the <see cref="HCONVLIST"/> struct.
    /// </summary>
    /// <param name="value">The <see cref="nint"/> value to wrap.</param>
    public HCONVLIST(nint value)
    {
        Value = value;
    }

    /// <summary>
    /// Allows for implicit conversion from <see cref="HCONVLIST"/> to nint
    /// </summary>
    /// <param name="value">The value to convert.</param>
    /// <returns>The converted <see cref="nint"/>.</returns>
    public static implicit operator nint(HCONVLIST value) => value.Value;

    /// <summary>
    /// Allows for explicit conversion from nint to <see cref="HCONVLIST"/>.
    /// </summary>
    /// <param name="value">The value to convert.</param>
    /// <returns>The converted <see cref="HCONVLIST"/>.</returns>
    public static explicit operator HCONVLIST(nint value) => new HCONVLIST(value);

    /// <summary>
    /// Compares two instances of the <see cref="HCONVLIST"/> struct for equality.
    /// </summary>
    /// <param name="other">The instance to compare to.</param>
    /// <returns><see langword="true"/> if the instances are equal; otherwise, <see langword="false"/>.</returns>
    public bool Equals(HCONVLIST other) => Value == other.Value;

    /// <inheritdoc />
    public override bool Equals(object? obj) => obj is HCONVLIST other && Equals(other);

    /// <inheritdoc />
    public override int GetHashCode() => Value.GetHashCode();

    /// <inheritdoc />
    public override string ToString() => $"0x{Value:x}";

    /// <summary>
    /// Compares two instances of the <see cref="HCONVLIST"/> struct for equality.
    /// </summary>
    /// <param name="left">The first instance to compare.</param>
    /// <param name="right">The second instance to compare.</param>
    /// <returns><see langword="true"/> if the instances are equal; otherwise, <see langword="false"/>.</returns>
    public static bool operator ==(HCONVLIST left, HCONVLIST right) => left.Value == right.Value;

    /// <summary>
    /// Compares two instances of the <see cref="HCONVLIST"/> struct for inequality.
    /// </summary>
    /// <param name="left">The first instance to compare.</param>
    /// <param name="right">The second instance to compare.</param>
    /// <returns><see langword="true"/> if the instances are not equal; otherwise, <see langword="false"/>.</returns>
    public static bool operator !=(HCONVLIST left, HCONVLIST right) => !(left == right);
}

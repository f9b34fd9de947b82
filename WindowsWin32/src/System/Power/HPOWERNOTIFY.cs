using System;
using System.CodeDom.Compiler;
using System.Diagnostics;

namespace Windows.Win32.System.Power;

/// <summary>
/// Handle to the notification.
/// </summary>
/// <remarks>
/// This type is exposed to P/Invoke methods as <see cref="nint"/>.<br/>
/// It can be implicitly cast from and to <see cref="nint"/>.
/// </remarks>
[DebuggerDisplay("{" + nameof(Value) + "}")]
[GeneratedCode("Microsoft.Windows.CsWin32", "0.3.49-beta+91f5c15987")]
public readonly struct HPOWERNOTIFY : IEquatable<HPOWERNOTIFY>
{
    /// <summary>
    /// The <see langword="nint"/> equivalent of the <see cref="HPOWERNOTIFY"/>
    /// </summary>
    public readonly nint Value;

    /// <summary>
    /// Allocates a new instance of the <see cref="HPOWERNOTIFY"/> struct.
    /// </summary>
    /// <param name="value">The <see cref="nint"/> value to wrap.</param>
    public HPOWERNOTIFY(nint value)
    {
        Value = value;
    }

    /// <summary>
    /// A <see cref="HPOWERNOTIFY"/> instance with value 0
    /// </summary>
    public static HPOWERNOTIFY Null => default;

    /// <inheritdoc cref="Value"/>
    public bool IsNull => Value == default;

    /// <summary>
    /// Allows for implicit conversion from <see cref="HPOWERNOTIFY"/> to nint
    /// </summary>
    /// <param name="value">The value to convert.</param>
    /// <returns>The converted <see cref="nint"/>.</returns>
    public static implicit operator nint(HPOWERNOTIFY value) => value.Value;

    /// <summary>
    /// Allows for explicit conversion from nint to <see cref="HPOWERNOTIFY"/>.
    /// </summary>
    /// <param name="value">The value to convert.</param>
    /// <returns>The converted <see cref="HPOWERNOTIFY"/>.</returns>
    public static explicit operator HPOWERNOTIFY(nint value) => new HPOWERNOTIFY(value);

    /// <summary>
    /// Compares two instances of the <see cref="HPOWERNOTIFY"/> struct for equality.
    /// </summary>
    /// <param name="other">The instance to compare to.</param>
    /// <returns><see langword="true"/> if the instances are equal; otherwise, <see langword="false"/>.</returns>
    public bool Equals(HPOWERNOTIFY other) => Value == other.Value;

    /// <inheritdoc />
    public override bool Equals(object? obj) => obj is HPOWERNOTIFY other && Equals(other);

    /// <inheritdoc />
    public override int GetHashCode() => Value.GetHashCode();

    /// <inheritdoc />
    public override string ToString() => $"0x{Value:x}";

    /// <summary>
    /// Compares two instances of the <see cref="HPOWERNOTIFY"/> struct for equality.
    /// </summary>
    /// <param name="left">The first instance to compare.</param>
    /// <param name="right">The second instance to compare.</param>
    /// <returns><see langword="true"/> if the instances are equal; otherwise, <see langword="false"/>.</returns>
    public static bool operator ==(HPOWERNOTIFY left, HPOWERNOTIFY right) => left.Value == right.Value;

    /// <summary>
    /// Compares two instances of the <see cref="HPOWERNOTIFY"/> struct for inequality.
    /// </summary>
    /// <param name="left">The first instance to compare.</param>
    /// <param name="right">The second instance to compare.</param>
    /// <returns><see langword="true"/> if the instances are not equal; otherwise, <see langword="false"/>.</returns>
    public static bool operator !=(HPOWERNOTIFY left, HPOWERNOTIFY right) => !(left == right);
}

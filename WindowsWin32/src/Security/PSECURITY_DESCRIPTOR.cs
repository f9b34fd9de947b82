using System;
using System.CodeDom.Compiler;
using System.Diagnostics;

namespace Windows.Win32.Security;

/// <summary>
/// Pointer to a security descriptor.
/// </summary>
/// <remarks>
/// This type is exposed to P/Invoke methods as <see cref="void"/>*.<br/>
/// It can be implicitly cast from and to <see cref="void"/>*.
/// </remarks>
[DebuggerDisplay("{" + nameof(Value) + "}")]
[GeneratedCode("Microsoft.Windows.CsWin32", "0.3.49-beta+91f5c15987")]
public readonly struct PSECURITY_DESCRIPTOR : IEquatable<PSECURITY_DESCRIPTOR>
{
    /// <summary>
    /// The void* equivalent of the <see cref="PSECURITY_DESCRIPTOR"/>
    /// </summary>
    public readonly unsafe void* Value;

    /// <summary>
    /// Allocates a new instance of the <see cref="PSECURITY_DESCRIPTOR"/> struct.
    /// </summary>
    /// <param name="value">The <see cref="void"/>* value to wrap.</param>
    public unsafe PSECURITY_DESCRIPTOR(void* value)
    {
        Value = value;
    }

    /// <summary>
    /// Allows for implicit conversion from <see cref="PSECURITY_DESCRIPTOR"/> to void*
    /// </summary>
    /// <param name="value">The value to convert.</param>
    /// <returns>The converted <see cref="void"/>*.</returns>
    public static unsafe implicit operator void*(PSECURITY_DESCRIPTOR value) => value.Value;

    /// <summary>
    /// Allows for explicit conversion from void* to <see cref="PSECURITY_DESCRIPTOR"/>.
    /// </summary>
    /// <param name="value">The value to convert.</param>
    /// <returns>The converted <see cref="PSECURITY_DESCRIPTOR"/>.</returns>
    public static unsafe explicit operator PSECURITY_DESCRIPTOR(void* value) => new PSECURITY_DESCRIPTOR(value);

    /// <summary>
    /// Compares two instances of the <see cref="PSECURITY_DESCRIPTOR"/> struct for equality.
    /// </summary>
    /// <param name="other">The instance to compare to.</param>
    /// <returns><see langword="true"/> if the instances are equal; otherwise, <see langword="false"/>.</returns>
    public unsafe bool Equals(PSECURITY_DESCRIPTOR other) => unchecked((nint)Value) == (nint)other.Value;

    /// <inheritdoc />
    public override bool Equals(object? obj) => obj is PSECURITY_DESCRIPTOR other && Equals(other);

    /// <inheritdoc />
    public override unsafe int GetHashCode() => unchecked((int)Value);

    /// <inheritdoc />
    public override unsafe string ToString() => unchecked($"0x{(nuint)Value:x}");

    /// <summary>
    /// Compares two instances of the <see cref="PSECURITY_DESCRIPTOR"/> struct for equality.
    /// </summary>
    /// <param name="left">The first instance to compare.</param>
    /// <param name="right">The second instance to compare.</param>
    /// <returns><see langword="true"/> if the instances are equal; otherwise, <see langword="false"/>.</returns>
    public static unsafe bool operator ==(PSECURITY_DESCRIPTOR left, PSECURITY_DESCRIPTOR right) => unchecked((nint)left.Value == (nint)right.Value);

    /// <summary>
    /// Compares two instances of the <see cref="PSECURITY_DESCRIPTOR"/> struct for inequality.
    /// </summary>
    /// <param name="left">The first instance to compare.</param>
    /// <param name="right">The second instance to compare.</param>
    /// <returns><see langword="true"/> if the instances are not equal; otherwise, <see langword="false"/>.</returns>
    public static bool operator !=(PSECURITY_DESCRIPTOR left, PSECURITY_DESCRIPTOR right) => !(left == right);
}

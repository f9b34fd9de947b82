using System;
using System.CodeDom.Compiler;
using System.Runtime.CompilerServices;

namespace Windows.Win32;

/// <summary>
/// Extension methods for inline array types.
/// </summary>
[GeneratedCode("Microsoft.Windows.CsWin32", "0.3.49-beta+91f5c15987")]
public static class InlineArrayIndexerExtensions
{
    /// <summary>
    /// Gets a slice of a span such that the result terminates at the first <c>\0</c> (U+0000) character encountered in the span.
    /// </summary>
    /// <param name="value">The span that contains the U+0000 terminated string.</param>
    /// <returns>
    /// A slice of the span that is terminated by the first <c>\0</c> (U+0000) character.
    /// If no such character is found, the <paramref name="value"/> variable is returned unmodified.
    /// </returns>
    public static ReadOnlySpan<char> SliceAtNull(this ReadOnlySpan<char> value)
    {
        var index = value.IndexOf('\0');
        return index >= 0 ? value.Slice(0, index) : value;
    }
}

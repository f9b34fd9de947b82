/*
 * Renders a Markdown string as the inlines of a WPF TextBlock. Setting Markdown clears and
 * rebuilds Inlines line by line, with ``` lines switching between fenced code mode and normal
 * mode, and a LineBreak between rendered lines. Each normal line is sorted into heading, bullet,
 * numbered item, quote or plain text. Its content is then scanned left to right for inline code,
 * bold and links, and bold and link labels recurse into the inline collection of their own Bold or
 * Span. No paragraphs or block elements are created, so the whole document stays one flow of
 * inlines.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace SuperDesktop.CustomControl
{
    public sealed class MarkdownTextBlock : TextBlock
    {
        /// <summary>
        /// Matched against the trimmed line, so an indented heading still counts; 1 to 6 hashes
        /// plus whitespace are needed, and "####### x" fails and falls through to plain text.
        /// </summary>
        private static readonly Regex HeadingRegex = new Regex(@"^(#{1,6})\s+(.+)$", RegexOptions.Compiled);
        /// <summary>
        /// The list and quote patterns are matched against the untrimmed line, but each allows
        /// leading whitespace itself.
        /// </summary>
        private static readonly Regex UnorderedListRegex = new Regex(@"^\s*[-*+]\s+(.+)$", RegexOptions.Compiled);
        /// <summary>
        /// Accepts "3." or "3)", while the output always uses a dot.
        /// </summary>
        private static readonly Regex OrderedListRegex = new Regex(@"^\s*(\d+)[.)]\s+(.+)$", RegexOptions.Compiled);
        private static readonly Regex QuoteRegex = new Regex(@"^\s*>\s?(.+)$", RegexOptions.Compiled);

        /// <summary>
        /// Defaults to the empty string, and the callback fires only on a change, so the initial
        /// empty value renders nothing.
        /// </summary>
        public static readonly DependencyProperty MarkdownProperty = DependencyProperty.Register(nameof(Markdown),
            typeof(string), typeof(MarkdownTextBlock), new PropertyMetadata(String.Empty, OnMarkdownChanged));

        public string Markdown
        {
            get => (string)GetValue(MarkdownProperty);
            set => SetValue(MarkdownProperty, value);
        }

        private static void OnMarkdownChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is MarkdownTextBlock textBlock)
            {
                // A null or non-string value becomes null, which RenderMarkdown treats as empty
                // and so only clears the content.
                textBlock.RenderMarkdown(e.NewValue as string);
            }
        }

        private void RenderMarkdown(string markdown)
        {
            // Clearing comes before the empty check, so assigning null or "" removes the previous
            // render.
            Inlines.Clear();

            if (string.IsNullOrEmpty(markdown))
            {
                return;
            }

            // Normalises CRLF and lone CR to LF before splitting, so "a\r\nb\rc" gives the three
            // lines a, b and c.
            var lines = markdown.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n');
            var inCodeBlock = false;
            var hasPreviousLine = false;

            foreach (var line in lines)
            {
                var trimmedLine = line.Trim();
                // A fence line is consumed whole, including any text after the backticks, and adds
                // no LineBreak; an unclosed fence renders every remaining line as code.
                if (trimmedLine.StartsWith("```", StringComparison.Ordinal))
                {
                    inCodeBlock = !inCodeBlock;
                    continue;
                }

                // The break goes before every rendered line except the first, so nothing trails.
                // Blank lines still count, so "a\n\nb" gives a, break, break, b and shows one
                // empty line.
                if (hasPreviousLine)
                {
                    Inlines.Add(new LineBreak());
                }

                if (inCodeBlock)
                {
                    // Code lines keep their indentation; an empty one becomes a single space so
                    // the line still holds a code run.
                    AddCodeRun(line.Length == 0 ? " " : line);
                }
                else
                {
                    AddMarkdownLine(line);
                }

                hasPreviousLine = true;
            }
        }

        private void AddMarkdownLine(string line)
        {
            var trimmedLine = line.Trim();
            if (trimmedLine.Length == 0)
            {
                return;
            }

            // Order decides ties: headings first, then bullets, numbers and quotes. "**x**" is not
            // a bullet because the second '*' is not whitespace.
            var headingMatch = HeadingRegex.Match(trimmedLine);
            if (headingMatch.Success)
            {
                AddHeading(headingMatch.Groups[1].Value.Length, headingMatch.Groups[2].Value.Trim());
                return;
            }

            var unorderedListMatch = UnorderedListRegex.Match(line);
            if (unorderedListMatch.Success)
            {
                // The marker becomes "• " whatever its indentation, so nesting depth is not shown.
                AddRun("• ");
                AddInlineMarkdown(unorderedListMatch.Groups[1].Value.Trim());
                return;
            }

            var orderedListMatch = OrderedListRegex.Match(line);
            if (orderedListMatch.Success)
            {
                // The number is kept as written, so "7) x" renders as "7. x".
                AddRun(orderedListMatch.Groups[1].Value + ". ");
                AddInlineMarkdown(orderedListMatch.Groups[2].Value.Trim());
                return;
            }

            var quoteMatch = QuoteRegex.Match(line);
            if (quoteMatch.Success)
            {
                // Only the first '>' is stripped, so "> > x" renders "> x" as italic text.
                var quoteSpan = new Span
                {
                    FontStyle = FontStyles.Italic,
                    Foreground = new SolidColorBrush(Color.FromRgb(102, 102, 102))
                };
                AddInlineMarkdown(quoteSpan.Inlines, quoteMatch.Groups[1].Value.Trim());
                Inlines.Add(quoteSpan);
                return;
            }

            // Plain lines keep leading spaces; only the end is trimmed.
            AddInlineMarkdown(line.TrimEnd());
        }

        private void AddHeading(int level, string text)
        {
            // Level 1 gets +4, level 2 gets +3, level 4 gets +1, and levels 5 and 6 get +0 and
            // differ only by weight. The size is copied from FontSize at render time, so a later
            // FontSize change does not resize existing headings.
            var fontSizeDelta = Math.Max(0, 5 - level);
            var heading = new Span
            {
                FontSize = FontSize + fontSizeDelta,
                FontWeight = FontWeights.SemiBold
            };

            AddInlineMarkdown(heading.Inlines, text);
            Inlines.Add(heading);
        }

        private void AddInlineMarkdown(string text)
        {
            AddInlineMarkdown(Inlines, text);
        }

        /// <summary>
        /// Worked example "a **b** c": 'a' matches nothing, and the next marker after index 0 is
        /// "**" at 2, so Run "a " is added. At 2 the bold is closed at 5 and "b" recurses into a
        /// Bold, moving to 7, and " c" becomes a plain Run.
        /// </summary>
        private void AddInlineMarkdown(InlineCollection inlines, string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return;
            }

            var index = 0;
            while (index < text.Length)
            {
                if (TryAppendInlineCode(inlines, text, ref index) ||
                    TryAppendBold(inlines, text, ref index) ||
                    TryAppendLink(inlines, text, ref index))
                {
                    continue;
                }

                // The search starts one past index so a marker that failed to match, such as a
                // lone '[' or '`', is emitted as text and the loop always advances.
                var nextIndex = FindNextSpecialIndex(text, index + 1);
                if (nextIndex < 0)
                {
                    nextIndex = text.Length;
                }

                inlines.Add(new Run(text.Substring(index, nextIndex - index)));
                index = nextIndex;
            }
        }

        private static bool TryAppendInlineCode(InlineCollection inlines, string text, ref int index)
        {
            if (text[index] != '`')
            {
                return false;
            }

            var endIndex = text.IndexOf('`', index + 1);
            // Rejects both a missing closing backtick (-1) and the empty pair ``; the content is
            // taken literally with no further parsing.
            if (endIndex <= index + 1)
            {
                return false;
            }

            inlines.Add(CreateCodeRun(text.Substring(index + 1, endIndex - index - 1)));
            index = endIndex + 1;
            return true;
        }

        private bool TryAppendBold(InlineCollection inlines, string text, ref int index)
        {
            if (!StartsWith(text, index, "**"))
            {
                return false;
            }

            // The first closing "**" ends the bold, so bold cannot nest, but code and links inside
            // it are parsed by the recursive call. "****" is rejected because endIndex equals
            // index + 2.
            var endIndex = text.IndexOf("**", index + 2, StringComparison.Ordinal);
            if (endIndex <= index + 2)
            {
                return false;
            }

            var bold = new Bold();
            AddInlineMarkdown(bold.Inlines, text.Substring(index + 2, endIndex - index - 2));
            inlines.Add(bold);
            index = endIndex + 2;
            return true;
        }

        private bool TryAppendLink(InlineCollection inlines, string text, ref int index)
        {
            // A '[' right after '!' is image syntax and stays literal, so "![a](u)" is shown as
            // typed.
            if (text[index] != '[' || (index > 0 && text[index - 1] == '!'))
            {
                return false;
            }

            var labelEnd = text.IndexOf("](", index, StringComparison.Ordinal);
            // The label ends at the first "](", so labels cannot contain it; an empty label "[]("
            // is rejected.
            if (labelEnd <= index + 1)
            {
                return false;
            }

            var urlEnd = text.IndexOf(')', labelEnd + 2);
            // The URL ends at the first ')', so a URL containing parentheses is cut short; an
            // empty URL rejects the link.
            if (urlEnd <= labelEnd + 2)
            {
                return false;
            }

            var label = text.Substring(index + 1, labelEnd - index - 1);
            var url = text.Substring(labelEnd + 2, urlEnd - labelEnd - 2);
            // The link is only styled text; no Hyperlink is created, so it cannot be clicked.
            var linkSpan = new Span
            {
                TextDecorations = System.Windows.TextDecorations.Underline,
                Foreground = new SolidColorBrush(Color.FromRgb(0, 128, 72))
            };
            AddInlineMarkdown(linkSpan.Inlines, label);
            inlines.Add(linkSpan);

            // The URL is shown as plain text in parentheses after the label; a whitespace-only URL
            // shows the label alone.
            if (!string.IsNullOrWhiteSpace(url))
            {
                inlines.Add(new Run($" ({url})"));
            }

            index = urlEnd + 1;
            return true;
        }

        private void AddCodeRun(string text)
        {
            Inlines.Add(CreateCodeRun(text));
        }

        private void AddRun(string text)
        {
            Inlines.Add(new Run(text));
        }

        /// <summary>
        /// Shared by fenced code lines and inline code spans.
        /// </summary>
        private static Run CreateCodeRun(string text)
        {
            return new Run(text)
            {
                FontFamily = new FontFamily("Consolas"),
                Background = new SolidColorBrush(Color.FromRgb(237, 239, 239))
            };
        }

        /// <summary>
        /// Returns the smallest index at or after startIndex of any backtick, "**" or '[', or -1 if
        /// there is none.
        /// </summary>
        private static int FindNextSpecialIndex(string text, int startIndex)
        {
            var codeIndex = text.IndexOf('`', startIndex);
            var boldIndex = text.IndexOf("**", startIndex, StringComparison.Ordinal);
            var linkIndex = text.IndexOf('[', startIndex);
            var nextIndex = -1;

            UpdateNextIndex(ref nextIndex, codeIndex);
            UpdateNextIndex(ref nextIndex, boldIndex);
            UpdateNextIndex(ref nextIndex, linkIndex);

            return nextIndex;
        }

        private static void UpdateNextIndex(ref int current, int candidate)
        {
            // -1 in current means nothing found yet, and negative candidates are ignored.
            if (candidate >= 0 && (current < 0 || candidate < current))
            {
                current = candidate;
            }
        }

        private static bool StartsWith(string text, int index, string value)
        {
            // The length check comes first so the comparison never reads past the end of text.
            return index + value.Length <= text.Length && String.Compare(text, index, value, 0, value.Length, StringComparison.Ordinal) == 0;
        }
    }
}

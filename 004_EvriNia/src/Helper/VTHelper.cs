using System;
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using System.Windows.Documents;

namespace EvriNia.Helper
{
    /// <summary>
    /// Simple HTML (links, bold, italic, underline, line breaks) as the text of a TextBlock.
    /// A link to "#name" is a hyperlink with the target name and no address; other links open in the browser.
    /// </summary>
    public static class VTHelper
    {
        private static readonly Regex TagRegex = new Regex(@"<(/?)(\w+)([^>]*)>");
        private static readonly Regex HrefRegex = new Regex(@"href\s*=\s*[""']([^""']*)[""']", RegexOptions.IgnoreCase);

        public static void SetHtmlText(TextBlock textBlock, string html)
        {
            html = html ?? string.Empty;
            textBlock.Inlines.Clear();
            var open = new Stack<KeyValuePair<string, InlineCollection>>();
            open.Push(new KeyValuePair<string, InlineCollection>(null, textBlock.Inlines));
            int position = 0;
            foreach (Match tag in TagRegex.Matches(html))
            {
                AddText(open.Peek().Value, html.Substring(position, tag.Index - position));
                position = tag.Index + tag.Length;
                string name = tag.Groups[2].Value.ToLowerInvariant();
                if (name == "br")
                {
                    open.Peek().Value.Add(new LineBreak());
                }
                else if (tag.Groups[1].Length > 0)
                {
                    if (open.Peek().Key == name)
                        open.Pop();
                }
                else
                {
                    Span span = CreateSpan(name, tag.Groups[3].Value);
                    if (span != null)
                    {
                        open.Peek().Value.Add(span);
                        open.Push(new KeyValuePair<string, InlineCollection>(name, span.Inlines));
                    }
                }
            }
            AddText(open.Peek().Value, html.Substring(position));
        }

        public static IEnumerable<Hyperlink> GetHyperlinks(InlineCollection inlines)
        {
            foreach (Inline inline in inlines)
            {
                if (inline is Hyperlink)
                    yield return (Hyperlink)inline;
                if (inline is Span)
                {
                    foreach (Hyperlink hyperlink in GetHyperlinks(((Span)inline).Inlines))
                        yield return hyperlink;
                }
            }
        }

        private static void AddText(InlineCollection inlines, string text)
        {
            if (text.Length > 0)
                inlines.Add(new Run(WebUtility.HtmlDecode(text)));
        }

        private static Span CreateSpan(string name, string attributes)
        {
            switch (name)
            {
                case "a":
                    var hyperlink = new Hyperlink();
                    string href = HrefRegex.Match(attributes).Groups[1].Value;
                    if (href.StartsWith("#"))
                    {
                        hyperlink.TargetName = href.Substring(1);
                    }
                    else if (Uri.IsWellFormedUriString(href, UriKind.Absolute))
                    {
                        hyperlink.NavigateUri = new Uri(href);
                        hyperlink.RequestNavigate += (s, e) => OpenUriHelper.Open(e.Uri.ToString());
                    }
                    return hyperlink;
                case "b":
                case "strong":
                    return new Bold();
                case "i":
                case "em":
                    return new Italic();
                case "u":
                    return new Underline();
                default:
                    return null;
            }
        }
    }
}

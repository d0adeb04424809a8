using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Navigation;

namespace AltaBex.Extensions
{

    public static class TextBlockExtensions
    {
        public static void ApplyStyling(this TextBlock textBlock)
        {
            textBlock.ApplyTextStyle();
            textBlock.ApplyColorScheme();
            textBlock.ApplyHyperlinks();
        }

        public static void ApplyColorScheme(this TextBlock textBlock)
        {
            // Text is cut at every "{{{" and "}}}", so "a {{{red:b}}} c" gives "a ", "red:b" and "
            // c". Text with no markers is left untouched.
            var parts = textBlock.Text.Split(new[] { "{{{", "}}}" }, StringSplitOptions.RemoveEmptyEntries);
            if (textBlock.Text.Contains("{{{"))
            {
                textBlock.Text = string.Empty;
                foreach (var part in parts)
                {
                    // Everything before the first colon is taken as the colour name. The rest is
                    // rejoined with colons, so text such as a URL keeps its own colons.
                    var subParts = part.Split(':');
                    if (subParts.Length > 1)
                    {
                        var colorName = subParts[0].Trim();
                        var text = string.Join(":", subParts.Skip(1));

                        var brush = FindBrushByName(colorName);

                        if (brush != null)
                        {
                            var run = new Run(text)
                            {
                                Foreground = brush
                            };
                            textBlock.Inlines.Add(run);
                        }
                        else
                        {
                            // An unknown name, e.g. "{{{blue:x}}}", or plain text that just holds
                            // a colon, such as "Time: 5", is kept whole, name and colon included.
                            var run = new Run(part);
                            textBlock.Inlines.Add(run);
                        }
                    }
                    else
                    {
                        var run = new Run(part);
                        textBlock.Inlines.Add(run);
                    }
                }
            }
        }

        public static void ApplyHyperlinks(this TextBlock textBlock)
        {
            var newInlines = new List<Inline>();

            foreach (var inline in textBlock.Inlines)
            {
                if (inline is Run run)
                {
                    var parts = run.Text.Split(new[] { "[[[", "):", "]]]" }, StringSplitOptions.RemoveEmptyEntries);
                    if (parts.Length == 1 || !parts[0].StartsWith("link("))
                    {
                        newInlines.Add(run);
                        continue;
                    }

                    // Drops the five characters of "link(", leaving the URL.
                    var url = parts[0].Substring(5);
                    var text = new Run(string.Join("", parts.Skip(1)))
                    {
                        Foreground = run.Foreground
                    };

                    var hyperlink = new Hyperlink(text)
                    {
                        NavigateUri = new Uri(url)
                    };
                    hyperlink.RequestNavigate += Hyperlink_RequestNavigate;

                    // The underline is drawn with a 1-unit pen in the link text's own brush, so a
                    // coloured link gets an underline of the same colour.
                    if (text.Foreground != null)
                    {
                        var pen = new Pen(text.Foreground, 1);
                        var textDecoration = new TextDecoration(TextDecorationLocation.Underline, pen, 0, TextDecorationUnit.FontRecommended, TextDecorationUnit.FontRecommended);
                        hyperlink.TextDecorations = new TextDecorationCollection() { textDecoration };
                    }

                    newInlines.Add(hyperlink);
                }
                else
                {
                    // Line breaks, spans and other inlines are kept as they are.
                    newInlines.Add(inline);
                }
            }

            // The new list is built first because the Inlines collection is being enumerated
            // above. The collection is then cleared and refilled in the same order.
            textBlock.Inlines.Clear();
            foreach (var inline in newInlines)
            {
                textBlock.Inlines.Add(inline);
            }
        }

        public static void ApplyTextStyle(this TextBlock textBlock)
        {
            // The alignment here acts on the whole TextBlock, not just one run. This step runs
            // first and rebuilds the runs from plain text, so the later passes colour and link
            // them; text without "<<<" is left untouched.
            var parts = textBlock.Text.Split(new[] { "<<<", ">>>" }, StringSplitOptions.RemoveEmptyEntries);
            if (textBlock.Text.Contains("<<<"))
            {
                textBlock.Text = string.Empty;
                foreach (var part in parts)
                {
                    // The part before the first colon is read as the attribute name and is not
                    // shown. Only "Center" changes anything, so "<<<Left:x>>>" just shows "x".
                    var subParts = part.Split(':');
                    if (subParts.Length > 1)
                    {
                        var attributeName = subParts[0].Trim();
                        var text = string.Join(":", subParts.Skip(1));

                        var run = new Run(text);

                        if (attributeName == "Center")
                        {
                            textBlock.HorizontalAlignment = HorizontalAlignment.Center;
                            textBlock.TextAlignment = TextAlignment.Center;
                        }

                        textBlock.Inlines.Add(run);
                    }
                    else
                    {
                        var run = new Run(part);
                        textBlock.Inlines.Add(run);
                    }
                }
            }
        }


        private static Brush FindBrushByName(string colorName)
        {
            // Matching is case-insensitive. Names not listed return null, which makes the caller
            // keep the marker text.
            switch (colorName.ToLower())
            {
                case "red":
                    return Brushes.Red;
                case "purple":
                    return new SolidColorBrush((Color)ColorConverter.ConvertFromString("#90287C"));
                case "lightgray":
                    return Brushes.LightGray;
                case "gray":
                    return Brushes.Gray;
                default:
                    return null;
            }
        }

        private static void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Starts a process for the link's absolute URI and marks the event handled.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }

    }
}

// Stand-in for TextMesh Pro's text information (TMPro.TMP_TextInfo, TMP_CharacterInfo, TMP_LinkInfo,
// TMP_LineInfo), written for this project from its callers in src/. No font is loaded: the layout is an
// estimate that a host can reason about. Each character is half the point size wide (a space a quarter),
// a line is 1.2 times the point size high (ascender 0.8, descender 0.2), text starts at the top-left of
// the rectangle and word-wraps at its width; <space=N> adds N units, <br> breaks the line, and
// <link="id">…</link> records a link. Positions are in the text's local space.
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;

namespace TMPro
{
    public struct TMP_CharacterInfo
    {
        public Vector3 topLeft;
        public Vector3 bottomLeft;
    }

    public struct TMP_LinkInfo
    {
        public int linkTextfirstCharacterIndex;
        internal string linkId;

        public string GetLinkID() => linkId;
    }

    public struct TMP_LineInfo
    {
        public float lineHeight;
    }

    public class TMP_TextInfo
    {
        public int linkCount;
        public TMP_LinkInfo[] linkInfo = new TMP_LinkInfo[0];
        public TMP_CharacterInfo[] characterInfo = new TMP_CharacterInfo[0];
        public TMP_LineInfo[] lineInfo = new TMP_LineInfo[0];

        internal sealed class ParsedText
        {
            public string Parsed;
            public readonly List<float> SpaceBefore = new List<float>();
            public readonly List<TMP_LinkInfo> Links = new List<TMP_LinkInfo>();
        }

        /// <summary>A tag is &lt;…&gt; holding no '&lt;' that starts with a letter, '/' or '#'.</summary>
        internal static ParsedText Parse(string text, float fontSize)
        {
            var result = new ParsedText();
            var parsed = new StringBuilder();
            float pendingSpace = 0f;
            text ??= "";
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (c == '<')
                {
                    int end = text.IndexOf('>', i + 1);
                    int nextOpen = text.IndexOf('<', i + 1);
                    if (end > i + 1 && (nextOpen < 0 || nextOpen > end))
                    {
                        string tag = text.Substring(i + 1, end - i - 1);
                        char first = tag[0];
                        // Any tag that starts with a letter, '/' or '#' is dropped here, even when
                        // its name is unknown, and only br, space= and link have an effect;
                        // TextMesh Pro shows an unrecognised tag as plain text.
                        if (char.IsLetter(first) || first == '/' || first == '#')
                        {
                            string lower = tag.ToLowerInvariant();
                            if (lower == "br")
                            {
                                Add('\n');
                            }
                            else if (lower.StartsWith("space="))
                            {
                                pendingSpace += ParseLength(tag.Substring(6), fontSize);
                            }
                            else if (lower.StartsWith("link"))
                            {
                                int eq = tag.IndexOf('=');
                                string id = eq < 0 ? "" : tag.Substring(eq + 1).Trim().Trim('"', '\'');
                                result.Links.Add(new TMP_LinkInfo { linkTextfirstCharacterIndex = parsed.Length, linkId = id });
                            }
                            i = end;
                            continue;
                        }
                    }
                }
                Add(c);
            }
            result.Parsed = parsed.ToString();
            return result;

            void Add(char ch)
            {
                parsed.Append(ch);
                result.SpaceBefore.Add(pendingSpace);
                pendingSpace = 0f;
            }
        }

        private static float ParseLength(string value, float fontSize)
        {
            value = value.Trim().Trim('"', '\'');
            int n = 0;
            while (n < value.Length && (char.IsDigit(value[n]) || value[n] == '.' || value[n] == '-' || value[n] == '+')) n++;
            if (!float.TryParse(value.Substring(0, n), NumberStyles.Float, CultureInfo.InvariantCulture, out float amount)) return 0f;
            return value.Substring(n).Trim().ToLowerInvariant() == "em" ? amount * fontSize : amount;
        }

        internal static TMP_TextInfo Generate(string text, float fontSize, Rect rect)
        {
            ParsedText parsed = Parse(text, fontSize);
            string chars = parsed.Parsed;
            float ascender = 0.8f * fontSize, descender = -0.2f * fontSize, lineHeight = 1.2f * fontSize;

            var left = new float[chars.Length];
            var line = new int[chars.Length];
            int currentLine = 0, lineStart = 0, lastBreak = -1;
            float x = rect.xMin;
            for (int k = 0; k < chars.Length; k++)
            {
                char c = chars[k];
                x += parsed.SpaceBefore[k];
                if (c == '\n')
                {
                    left[k] = x;
                    line[k] = currentLine;
                    currentLine++;
                    lineStart = k + 1;
                    lastBreak = -1;
                    x = rect.xMin;
                    continue;
                }
                float advance = c == '\r' ? 0f : char.IsWhiteSpace(c) ? 0.25f * fontSize : 0.5f * fontSize;
                if (!char.IsWhiteSpace(c) && x + advance > rect.xMax && k > lineStart)
                {
                    currentLine++;
                    if (lastBreak >= lineStart && lastBreak + 1 < k)
                    {
                        float shift = rect.xMin - left[lastBreak + 1];
                        for (int m = lastBreak + 1; m < k; m++)
                        {
                            left[m] += shift;
                            line[m] = currentLine;
                        }
                        x += shift;
                        lineStart = lastBreak + 1;
                    }
                    else
                    {
                        x = rect.xMin;
                        lineStart = k;
                    }
                    lastBreak = -1;
                }
                left[k] = x;
                line[k] = currentLine;
                if (char.IsWhiteSpace(c)) lastBreak = k;
                x += advance;
            }

            // Each array is sized to exactly the characters, lines and links made, so its Length
            // is the count; TextMesh Pro's characterInfo and lineInfo arrays can be longer than
            // characterCount and lineCount.
            var info = new TMP_TextInfo
            {
                characterInfo = new TMP_CharacterInfo[chars.Length],
                lineInfo = new TMP_LineInfo[currentLine + 1],
                linkInfo = parsed.Links.ToArray(),
                linkCount = parsed.Links.Count
            };
            for (int k = 0; k < chars.Length; k++)
            {
                float baseline = rect.yMax - ascender - line[k] * lineHeight;
                info.characterInfo[k] = new TMP_CharacterInfo
                {
                    topLeft = new Vector3(left[k], baseline + ascender, 0f),
                    bottomLeft = new Vector3(left[k], baseline + descender, 0f)
                };
            }
            for (int l = 0; l < info.lineInfo.Length; l++) info.lineInfo[l].lineHeight = lineHeight;
            return info;
        }
    }
}

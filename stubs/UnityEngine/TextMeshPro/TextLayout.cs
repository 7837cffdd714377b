// Stand-in for TextMeshPro's text generator, so SevenUI builds and runs without TextMeshPro: parses the rich text,
// measures it with the font's glyphs (weight table and fallbacks), wraps it into lines and places the characters.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.TextCore;

namespace TMPro;

internal sealed class TextLayout
{
    internal sealed class Item
    {
        public char c;
        public bool isChar = true, visible, space, lineBreak, nobr, bold, italic;
        public float size, voffset, mono, cspace, lineHeight = float.NaN, x, advance, left, width, top, height;
        public int link = -1;

        public Item Copy() => (Item)MemberwiseClone();
    }

    private sealed class Line
    {
        public int start, end;
        public float width, descent, size, baseline;
    }

    // Tags that change nothing measured here; any other unknown tag is drawn as text, as TextMeshPro does.
    private static readonly HashSet<string> Ignored = new(("color alpha style u s mark font font-weight material lowercase smallcaps "
        + "align indent line-indent margin width rotate pos gradient noparse sup sub").Split(' '));

    private readonly TMP_Text text;
    private readonly float baseSize, ascentEm, descentEm, gapEm;
    private readonly List<Item> items = new();
    private readonly List<Line> lines = new();
    private readonly List<TMP_LinkInfo> links = new();
    private readonly List<float> sizes = new();
    private int bold, italic, upper, nobr, characters;
    public float width, height;
    public bool brokeWord;

    public TextLayout(TMP_Text text, string source, float size, float wrapWidth)
    {
        this.text = text;
        baseSize = size;
        var face = text.font ? text.font.faceInfo : default;
        if (face.pointSize > 0f && face.lineHeight > 0f)
        {
            ascentEm = face.ascentLine / face.pointSize;
            descentEm = -face.descentLine / face.pointSize;
            gapEm = face.lineHeight / face.pointSize - ascentEm - descentEm;
        }
        else
        {
            // a glyph-less font: a line is 1.2 em
            ascentEm = 0.9f;
            descentEm = 0.3f;
        }
        Parse(source ?? "");
        Wrap(wrapWidth);
        Finish();
    }

    private void Parse(string s)
    {
        var state = new Item { size = baseSize, bold = (text.fontStyle & FontStyles.Bold) != 0, italic = (text.fontStyle & FontStyles.Italic) != 0 };
        for (var i = 0; i < s.Length; i++)
        {
            if (s[i] == '<' && text.richText)
            {
                var end = Tag(s, i, state);
                if (end > i) { i = end; continue; }
            }
            // Each UTF-16 unit is added on its own, so a surrogate pair becomes two items that are
            // looked up and measured separately. TextMeshPro joins the pair into one code point.
            if (s[i] != '\r') Add(s[i], state);
        }
    }

    private void Add(char c, Item state)
    {
        var item = state.Copy();
        item.bold |= bold > 0;
        item.italic |= italic > 0;
        item.nobr = nobr > 0;
        item.c = upper > 0 || (text.fontStyle & FontStyles.UpperCase) != 0 ? char.ToUpperInvariant(c) : c;
        if (c == '\n') item.lineBreak = true;
        else Measure(item);
        items.Add(item);
        characters++;
    }

    private void Measure(Item item)
    {
        float size = item.size;
        item.space = char.IsWhiteSpace(item.c) || item.c == '\u200B';
        item.visible = !item.space;
        var fakeBold = Resolve(item.c == '\t' ? ' ' : item.c, item.bold, item.italic, out var face, out var glyph);
        if (glyph != null && face.faceInfo.pointSize > 0f)
        {
            var scale = size / face.faceInfo.pointSize;
            var m = glyph.metrics;
            item.advance = m.horizontalAdvance * scale;
            item.left = m.horizontalBearingX * scale;
            item.width = m.width * scale;
            item.top = m.horizontalBearingY * scale;
            item.height = m.height * scale;
        }
        else
        {
            // no glyph to measure: a fixed share of the size
            item.advance = 0.5f * size;
            item.left = 0.05f * size;
            item.width = 0.4f * size;
            item.top = item.height = 0.7f * size;
        }
        if (item.c == '\u200B') item.advance = 0f;
        if (fakeBold) item.advance += 0.07f * size;
        Space(item);
    }

    private void Space(Item item)
    {
        if (item.mono > 0f)
        {
            item.left = (item.mono - item.width) / 2f;
            item.advance = item.mono;
        }
        item.advance += text.characterSpacing * 0.01f * item.size + item.cspace;
    }

    // The face drawing the character: the weight table's bold/italic typeface when set, else the font itself
    // (then bold is faked by extra advance), each with its fallbacks. Returns whether bold must be faked.
    private bool Resolve(uint c, bool isBold, bool isItalic, out TMP_FontAsset face, out Glyph glyph)
    {
        face = null;
        glyph = null;
        var font = text.font;
        if (!font) return isBold;
        var pair = font.fontWeightTable[isBold ? 7 : 4];
        var styled = isItalic ? pair.italicTypeface : isBold ? pair.regularTypeface : null;
        if (styled && Find(styled, c, 0, out face, out glyph)) return false;
        Find(font, c, 0, out face, out glyph);
        return isBold;
    }

    private static bool Find(TMP_FontAsset font, uint c, int depth, out TMP_FontAsset face, out Glyph glyph)
    {
        face = font;
        glyph = null;
        if (!font.HasGlyphs || (glyph = font.Find(c)) != null) return true;
        if (depth < 8 && font.fallbackFontAssetTable != null)
            foreach (var fallback in font.fallbackFontAssetTable)
                if (fallback && Find(fallback, c, depth + 1, out face, out glyph)) return true;
        face = null;
        return false;
    }

    // Reads the tag at s[at] into the state; returns the index of its '>' or -1 when it is not a tag.
    private int Tag(string s, int at, Item state)
    {
        var close = s.IndexOf('>', at + 1);
        if (close < 0) return -1;
        var body = s.Substring(at + 1, close - at - 1);
        var closing = body.StartsWith("/");
        if (closing) body = body.Substring(1);
        var cut = body.IndexOfAny(new[] { '=', ' ' });
        var name = (cut < 0 ? body : body.Substring(0, cut)).ToLowerInvariant();
        var value = cut >= 0 && body[cut] == '=' ? body.Substring(cut + 1).Trim() : "";
        if (value.StartsWith("\""))
        {
            var quote = value.IndexOf('"', 1);
            value = quote > 0 ? value.Substring(1, quote - 1) : value.Trim('"');
        }
        else if (value.IndexOf(' ') is var space and >= 0) value = value.Substring(0, space);
        var step = closing ? -1 : 1;
        switch (name)
        {
            case "b": bold = Math.Max(0, bold + step); break;
            case "i": italic = Math.Max(0, italic + step); break;
            case "uppercase": case "allcaps": upper = Math.Max(0, upper + step); break;
            case "nobr": nobr = Math.Max(0, nobr + step); break;
            case "size":
                if (closing) { state.size = sizes.Count > 0 ? sizes[sizes.Count - 1] : baseSize; if (sizes.Count > 0) sizes.RemoveAt(sizes.Count - 1); break; }
                sizes.Add(state.size);
                var amount = Length(value, baseSize, baseSize);
                state.size = value.StartsWith("+") || value.StartsWith("-") ? baseSize + amount : amount;
                break;
            case "mspace": state.mono = closing ? 0f : Length(value, state.size, state.size); break;
            case "cspace": state.cspace = closing ? 0f : Length(value, state.size, state.size); break;
            case "voffset": state.voffset = closing ? 0f : Length(value, state.size, state.size); break;
            case "line-height":
                state.lineHeight = closing ? float.NaN : Length(value, state.size, (ascentEm + descentEm + gapEm) * state.size);
                break;
            case "space":
                if (!closing) items.Add(new Item { isChar = false, size = state.size, advance = Length(value, state.size, state.size) });
                break;
            case "br": if (!closing) Add('\n', state); break;
            // A sprite is a fixed square of one em with its top at 0.8 em, whatever the sprite
            // asset holds, and nothing of the sprite is drawn. TextMeshPro sizes and textures it
            // from the sprite asset's glyph.
            case "sprite":
                if (closing) break;
                var sprite = state.Copy();
                sprite.c = '\uE000';
                sprite.visible = true;
                sprite.advance = sprite.width = sprite.height = state.size;
                sprite.top = 0.8f * state.size;
                Space(sprite);
                items.Add(sprite);
                characters++;
                break;
            case "link":
                if (!closing) { links.Add(new TMP_LinkInfo { id = value, linkTextfirstCharacterIndex = characters }); state.link = links.Count - 1; break; }
                if (state.link < 0) break;
                var link = links[state.link];
                link.linkTextLength = characters - link.linkTextfirstCharacterIndex;
                links[state.link] = link;
                state.link = -1;
                break;
            default:
                // Tags listed in Ignored, and colour tags starting with '#', are consumed with no
                // effect. Unlike TextMeshPro, <color>, <sup>, <sub>, <lowercase>, <smallcaps>,
                // <font>, <align>, <indent> and <pos> leave the text as it is, and <noparse> does
                // not stop later tags from being read.
                if (!name.StartsWith("#") && !Ignored.Contains(name)) return -1;
                break;
        }
        return close;
    }

    private static float Length(string value, float em, float whole)
    {
        var unit = 1f;
        if (value.EndsWith("em")) { unit = em; value = value.Substring(0, value.Length - 2); }
        else if (value.EndsWith("%")) { unit = whole / 100f; value = value.Substring(0, value.Length - 1); }
        else if (value.EndsWith("px")) value = value.Substring(0, value.Length - 2);
        return float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var number) ? number * unit : 0f;
    }

    // Breaks after the last space before the overflowing character, or inside a word that is longer than the line.
    private void Wrap(float wrapWidth)
    {
        int start = 0, lastSpace = -1;
        var pen = 0f;
        for (var i = 0; i < items.Count; i++)
        {
            var item = items[i];
            var overflow = !item.lineBreak && !item.space && i > start && pen + item.advance > wrapWidth + 0.001f;
            if (overflow)
            {
                if (lastSpace >= start) i = lastSpace;
                else { brokeWord = true; i--; }
            }
            if (item.lineBreak || overflow)
            {
                lines.Add(new Line { start = start, end = i });
                start = i + 1;
                pen = 0f;
                lastSpace = -1;
                continue;
            }
            if (item.space && !item.nobr && item.c != '\u00A0') lastSpace = i;
            pen += item.advance;
        }
        if (start < items.Count) lines.Add(new Line { start = start, end = items.Count - 1 });
    }

    // Pen positions, line widths (without trailing spaces) and baselines measured down from the top of the text.
    private void Finish()
    {
        width = height = 0f;
        for (var k = 0; k < lines.Count; k++)
        {
            var line = lines[k];
            float pen = 0f, ascent = 0f;
            line.width = line.descent = line.size = 0f;
            for (var i = line.start; i <= line.end; i++)
            {
                var item = items[i];
                item.x = pen;
                pen += item.advance;
                if (!item.space && !item.lineBreak) line.width = pen;
                if (!item.isChar) continue;
                ascent = Math.Max(ascent, item.size * ascentEm + item.voffset);
                line.descent = Math.Max(line.descent, item.size * descentEm - item.voffset);
                line.size = Math.Max(line.size, item.size);
            }
            if (k == 0) line.baseline = -ascent;
            else
            {
                var previous = lines[k - 1];
                var forced = items[previous.end].lineHeight;
                line.baseline = previous.baseline - text.lineSpacing * 0.01f * baseSize
                    - (float.IsNaN(forced) ? previous.descent + ascent + gapEm * Math.Max(previous.size, line.size) : forced);
            }
            width = Math.Max(width, line.width);
            height = line.descent - line.baseline;
        }
    }

    // Cuts the text at the first line that overflows the box and ends it with an ellipsis.
    public void Ellipsize(float boxWidth, float boxHeight)
    {
        var cut = -1;
        for (var k = 0; k < lines.Count && cut < 0; k++)
        {
            if (k > 0 && lines[k].descent - lines[k].baseline > boxHeight + 0.01f) cut = k - 1;
            else if (lines[k].width > boxWidth + 0.01f) cut = k;
        }
        if (cut < 0) return;
        var line = lines[cut];
        lines.RemoveRange(cut + 1, lines.Count - cut - 1);
        var dots = items[line.start].Copy();
        dots.c = '\u2026';
        dots.link = -1;
        dots.lineBreak = false;
        dots.isChar = true;
        Measure(dots);
        var j = line.end;
        while (j >= line.start && (items[j].space || items[j].lineBreak || items[j].x + items[j].advance + dots.advance > boxWidth)) j--;
        items.RemoveRange(j + 1, items.Count - j - 1);
        items.Add(dots);
        line.end = items.Count - 1;
        Finish();
    }

    // Places the lines in the box by the alignment and writes the characters and links; returns the visible extents.
    public bool Fill(TMP_TextInfo info, Rect box, int alignment, out Vector3 min, out Vector3 max)
    {
        var count = 0;
        foreach (var item in items) if (item.isChar) count++;
        if (info.characterInfo.Length < count) info.characterInfo = new TMP_CharacterInfo[Math.Max(count, 2 * info.characterInfo.Length)];
        info.characterCount = count;
        info.linkCount = links.Count;
        info.linkInfo = links.ToArray();

        int horizontal = alignment & 0xFF, vertical = alignment & 0xFF00;
        float middle = box.center.y, shift = vertical switch
        {
            0x100 => box.yMax,
            0x400 => box.yMin + height,
            0x800 when lines.Count > 0 => middle - lines[0].baseline,
            _ => middle + height / 2f,
        };
        min = new Vector3(float.MaxValue, float.MaxValue);
        max = new Vector3(float.MinValue, float.MinValue);
        var index = 0;
        foreach (var line in lines)
        {
            var x = horizontal == 2 ? box.center.x - line.width / 2f : horizontal == 4 ? box.xMax - line.width : box.xMin;
            for (var i = line.start; i <= line.end; i++)
            {
                var item = items[i];
                if (!item.isChar) continue;
                float origin = x + item.x, baseLine = line.baseline + item.voffset, left = origin + item.left;
                float top = baseLine + item.top, bottom = top - item.height, right = left + item.width;
                info.characterInfo[index++] = new TMP_CharacterInfo
                {
                    isVisible = item.visible, pointSize = item.size,
                    origin = origin, xAdvance = origin + item.advance, baseLine = baseLine,
                    bottomLeft = new Vector3(left, bottom), topLeft = new Vector3(left, top),
                    topRight = new Vector3(right, top), bottomRight = new Vector3(right, bottom),
                };
                if (!item.visible) continue;
                min = Vector3.Min(min, new Vector3(left, bottom));
                max = Vector3.Max(max, new Vector3(right, top));
            }
        }
        // Midline centres the drawn glyphs rather than the line boxes.
        if (vertical == 0x1000 && min.y <= max.y) shift = middle - (min.y + max.y) / 2f;
        for (var i = 0; i < count; i++)
        {
            ref var c = ref info.characterInfo[i];
            c.baseLine += shift;
            c.bottomLeft.y += shift;
            c.topLeft.y += shift;
            c.topRight.y += shift;
            c.bottomRight.y += shift;
            // Only vertex_BL and vertex_TL get positions here, and no UVs or vertex colours are
            // written. TextMeshPro also fills vertex_TR and vertex_BR, along with each vertex's
            // colour and UVs.
            c.vertex_BL.position = c.bottomLeft;
            c.vertex_TL.position = c.topLeft;
        }
        min.y += shift;
        max.y += shift;
        return min.x <= max.x;
    }
}

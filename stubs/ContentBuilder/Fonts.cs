// Part of the stand-in for MonoGame's content builder: draws printable ASCII from a TrueType font
// with StbTrueTypeSharp and writes it as a MonoGame SpriteFont.
using System;
using System.Collections.Generic;
using System.IO;
using StbTrueTypeSharp;

namespace ContentBuilder
{
    static class Fonts
    {
        const int AtlasWidth = 512;

        struct Glyph
        {
            public char Character;
            public int X, Y, Width, Height, OffsetX, OffsetY, Advance;
            public byte[] Alpha;
        }

        public static unsafe void Build(string fontFile, string target, float pixelHeight)
        {
            StbTrueType.stbtt_fontinfo font = StbTrueType.CreateFont(File.ReadAllBytes(fontFile), 0);
            float scale = StbTrueType.stbtt_ScaleForPixelHeight(font, pixelHeight);
            int ascent, descent, lineGap;
            StbTrueType.stbtt_GetFontVMetrics(font, &ascent, &descent, &lineGap);
            int baseline = (int)Math.Round(ascent * scale);
            int lineSpacing = (int)Math.Round((ascent - descent + lineGap) * scale);

            // Glyphs are packed in rows, a pixel apart.
            List<Glyph> glyphs = new List<Glyph>();
            int x = 1, y = 1, rowHeight = 0;
            // Only printable ASCII, space to tilde, is drawn, unlike MonoGame's font processor,
            // which draws the character regions listed in the font description.
            for (char c = ' '; c <= '~'; c++)
            {
                int advance, leftSideBearing, x0, y0, x1, y1;
                StbTrueType.stbtt_GetCodepointHMetrics(font, c, &advance, &leftSideBearing);
                StbTrueType.stbtt_GetCodepointBitmapBox(font, c, scale, scale, &x0, &y0, &x1, &y1);
                Glyph glyph = new Glyph
                {
                    Character = c,
                    Width = x1 - x0,
                    Height = y1 - y0,
                    OffsetX = x0,
                    OffsetY = baseline + y0,
                    Advance = (int)Math.Round(advance * scale),
                };
                glyph.Alpha = new byte[Math.Max(glyph.Width * glyph.Height, 1)];
                if (glyph.Width > 0 && glyph.Height > 0)
                {
                    fixed (byte* alpha = glyph.Alpha)
                        StbTrueType.stbtt_MakeCodepointBitmap(font, alpha, glyph.Width, glyph.Height, glyph.Width, scale, scale, c);
                }
                if (x + glyph.Width + 1 > AtlasWidth)
                {
                    x = 1;
                    y += rowHeight + 1;
                    rowHeight = 0;
                }
                glyph.X = x;
                glyph.Y = y;
                x += glyph.Width + 1;
                rowHeight = Math.Max(rowHeight, glyph.Height);
                glyphs.Add(glyph);
            }

            // White, premultiplied by the glyph's coverage.
            int atlasHeight = y + rowHeight + 1;
            byte[] pixels = new byte[AtlasWidth * atlasHeight * 4];
            foreach (Glyph glyph in glyphs)
            {
                for (int row = 0; row < glyph.Height; row++)
                {
                    for (int col = 0; col < glyph.Width; col++)
                    {
                        byte a = glyph.Alpha[row * glyph.Width + col];
                        int i = ((glyph.Y + row) * AtlasWidth + glyph.X + col) * 4;
                        pixels[i] = pixels[i + 1] = pixels[i + 2] = pixels[i + 3] = a;
                    }
                }
            }

            string[] readers =
            {
                Xnb.Reader("SpriteFontReader"),
                Xnb.Reader("Texture2DReader"),
                Xnb.Reader("ListReader`1[[Microsoft.Xna.Framework.Rectangle, MonoGame.Framework]]"),
                Xnb.Reader("RectangleReader"),
                Xnb.Reader("ListReader`1[[System.Char, mscorlib]]"),
                Xnb.Reader("CharReader"),
                Xnb.Reader("ListReader`1[[Microsoft.Xna.Framework.Vector3, MonoGame.Framework]]"),
                Xnb.Reader("Vector3Reader"),
            };
            Xnb.Write(target, readers, w =>
            {
                w.Write7BitEncodedInt(1);
                w.Write7BitEncodedInt(2);
                Program.WriteTexture(w, AtlasWidth, atlasHeight, pixels);

                // Bounds in the texture, then the cropping: where each glyph sits in its line.
                w.Write7BitEncodedInt(3);
                w.Write(glyphs.Count);
                foreach (Glyph glyph in glyphs)
                    WriteRectangle(w, glyph.X, glyph.Y, glyph.Width, glyph.Height);
                w.Write7BitEncodedInt(3);
                w.Write(glyphs.Count);
                foreach (Glyph glyph in glyphs)
                    WriteRectangle(w, 0, glyph.OffsetY, glyph.Width, glyph.Height);

                w.Write7BitEncodedInt(5);
                w.Write(glyphs.Count);
                foreach (Glyph glyph in glyphs)
                    w.Write(glyph.Character);

                w.Write(lineSpacing);
                // Spacing is always 0 here, and below the default character is always '?', where
                // MonoGame's processor takes both from the font description.
                w.Write(0f);

                // Left side bearing, width and right side bearing of each glyph.
                w.Write7BitEncodedInt(7);
                w.Write(glyphs.Count);
                foreach (Glyph glyph in glyphs)
                {
                    w.Write((float)glyph.OffsetX);
                    w.Write((float)glyph.Width);
                    w.Write((float)(glyph.Advance - glyph.OffsetX - glyph.Width));
                }

                w.Write(true);
                w.Write('?');
            });
        }

        static void WriteRectangle(BinaryWriter w, int x, int y, int width, int height)
        {
            w.Write(x);
            w.Write(y);
            w.Write(width);
            w.Write(height);
        }
    }
}

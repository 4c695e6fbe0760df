/*
 * Draws the launcher's banner into a given rectangle. When the game's title picture could be
 * loaded, it uses the middle strip of that picture; otherwise it paints a sunset over the sea.
 * SetGameDir loads the picture and caches it in static fields, and Paint only reads it, so the
 * last SetGameDir call decides which branch later paints take. Both branches end with the tag text
 * in the bottom-right corner and a line along the bottom.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;

namespace HolidayPort
{
    /// <summary>Banner des Starters: Titelbild des Spiels (GRAFIK/TIT80X60.BMP oder TIT64X48.BMP),
    /// ohne Bilddatei ein gemalter Himmel mit Sonne und Meer.</summary>
    internal static class Banner
    {
        private static Image picture;
        private static string pictureFor;  // Spielordner, aus dem das Bild stammt

        public static void SetGameDir(string dir)
        {
            // The same folder, compared without case, keeps the cached picture. Two null folders
            // also count as equal, so a first call with null does nothing.
            if (string.Equals(dir, pictureFor, StringComparison.OrdinalIgnoreCase)) return;
            // The folder is recorded before loading, so a folder whose picture fails to load is
            // not tried again until another folder is set.
            pictureFor = dir;
            if (picture != null)
            {
                picture.Dispose();
                picture = null;
            }
            if (string.IsNullOrEmpty(dir)) return;
            // TIT80X60.BMP is tried before TIT64X48.BMP. The loop stops at the first picture that
            // loads, and an exception on one name just moves on to the next.
            foreach (string name in new string[] { "TIT80X60.BMP", "TIT64X48.BMP" })
            {
                string path = Path.Combine(dir, "GRAFIK", name);
                try
                {
                    if (!File.Exists(path)) continue;
                    // Image.FromStream needs its stream for the lifetime of the image, so the
                    // picture is copied into a new Bitmap and both the stream and the decoded
                    // image are disposed here. Reading all bytes first also leaves the file
                    // closed.
                    using (MemoryStream stream = new MemoryStream(File.ReadAllBytes(path)))
                    using (Image image = Image.FromStream(stream))
                        picture = new Bitmap(image);
                    break;
                }
                catch (Exception) { }
            }
        }

        public static void Paint(Graphics g, Rectangle r, string tag)
        {
            g.SmoothingMode = SmoothingMode.AntiAlias;
            g.InterpolationMode = InterpolationMode.HighQualityBicubic;
            if (picture != null)
            {
                using (LinearGradientBrush b = new LinearGradientBrush(r, Color.FromArgb(30, 30, 34), Theme.Back, LinearGradientMode.Horizontal))
                    g.FillRectangle(b, r);

                // Mittlerer Streifen des Titelbilds.
                RectangleF src = new RectangleF(0, picture.Height * 0.23f, picture.Width, picture.Height * 0.55f);
                // Scales the strip to the banner height and keeps its aspect ratio. A 400 x 300
                // picture gives a 400 x 165 strip, which in a 110-pixel banner becomes about 267
                // pixels wide.
                float w = src.Width * r.Height / src.Height;
                RectangleF dest = new RectangleF(r.Left, r.Top, w, r.Height);
                g.DrawImage(picture, dest, src, GraphicsUnit.Pixel);

                // Fades from transparent to the background colour over the last 80 scaled pixels
                // of the picture, so its right edge runs into the panel colour before the word
                // PORT.
                using (LinearGradientBrush fade = new LinearGradientBrush(new RectangleF(dest.Right - Theme.S(80), r.Top, Theme.S(80), r.Height), Color.FromArgb(0, Theme.Back), Theme.Back, LinearGradientMode.Horizontal))
                    g.FillRectangle(fade, dest.Right - Theme.S(80), r.Top, Theme.S(80) + 1, r.Height);
                using (Font f = Theme.Display(22, FontStyle.Bold))
                using (SolidBrush txt = new SolidBrush(Theme.Accent))
                    g.DrawString("PORT", f, txt, dest.Right + Theme.S(10), r.Top + r.Height / 2f - Theme.S(18));
            }
            else
            {
                using (LinearGradientBrush sky = new LinearGradientBrush(r, Color.FromArgb(28, 70, 120), Color.FromArgb(250, 168, 72), LinearGradientMode.Vertical))
                    g.FillRectangle(sky, r);

                int horizon = r.Top + (int)(r.Height * 0.68f);
                int dia = Theme.S(64);
                using (SolidBrush sun = new SolidBrush(Color.FromArgb(255, 236, 140)))
                    g.FillEllipse(sun, r.Right - Theme.S(190), horizon - dia / 2, dia, dia);
                // The sea is painted after the sun, which is centred on the horizon, so it hides
                // the sun's lower half.
                using (LinearGradientBrush sea = new LinearGradientBrush(
                    new Rectangle(r.Left, horizon, r.Width, r.Bottom - horizon + 1), Color.FromArgb(24, 96, 150), Color.FromArgb(8, 40, 76), LinearGradientMode.Vertical))
                    g.FillRectangle(sea, r.Left, horizon, r.Width, r.Bottom - horizon);

                using (Font big = Theme.Display(26, FontStyle.Bold))
                using (SolidBrush txt = new SolidBrush(Theme.Accent))
                using (SolidBrush shade = new SolidBrush(Color.FromArgb(140, 0, 0, 0)))
                {
                    g.DrawString("HOLIDAY ISLAND", big, shade, r.Left + Theme.S(26), r.Top + Theme.S(30));
                    g.DrawString("HOLIDAY ISLAND", big, txt, r.Left + Theme.S(24), r.Top + Theme.S(28));
                }
            }
            using (Font small = Theme.Display(10, FontStyle.Bold))
            using (SolidBrush txt = new SolidBrush(Theme.Brass))
            using (SolidBrush shade = new SolidBrush(Color.FromArgb(180, 0, 0, 0)))
            {
                SizeF tsz = g.MeasureString(tag, small);
                float tx = r.Right - tsz.Width - Theme.S(16), ty = r.Bottom - tsz.Height - Theme.S(10);
                g.DrawString(tag, small, shade, tx + 1, ty + 1);
                g.DrawString(tag, small, txt, tx, ty);
            }
            // Rectangle.Bottom lies just outside the rectangle, so the line is drawn one pixel
            // above it.
            using (Pen line = new Pen(Theme.Border)) g.DrawLine(line, r.Left, r.Bottom - 1, r.Right, r.Bottom - 1);
        }
    }
}

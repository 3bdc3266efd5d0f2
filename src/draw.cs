/*
 * Holds the data of one drawn annotation and renders it with GDI+. A Shape records its tool,
 * points, color and width, and also the font size and alignment for text and a shape index for the
 * rectangle tool. Painter.Draw dispatches on the tool: freehand kinds are drawn through every
 * point, text from the first point, and lines, rectangles and arrows from the first and last
 * point. The fourteen rectangle-tool outlines come from ShapePath, indexed the same way as
 * ShapeNames, while Norm and Square turn a drag into a rectangle or a square corner. Text is
 * measured and drawn with the same bold font family, so Measure matches what DrawText paints.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace GarroNia
{
    /// <summary>
    /// Plain mutable record of one figure; Draw reads Kind and Pts for every figure, Text, FontPx,
    /// HAlign and VAlign only for text, and SKind only for the rectangle tool.
    /// </summary>
    internal class Shape
    {
        public Tool Kind;
        /// <summary>
        /// Draw returns without drawing anything while this list is empty; with one point, freehand
        /// kinds draw a dot.
        /// </summary>
        public List<Point> Pts = new List<Point>();
        public Color Color;
        public float Width;
        public string Text;
        public float FontPx;
        /// <summary>
        /// Text anchoring multipliers: 0 puts the left or top edge at Pts[0], 1 centres the text on
        /// it, 2 puts the right or bottom edge there.
        /// </summary>
        public int HAlign, VAlign;
        public int SKind;          // Dikdörtgen aracının şekli (0-13: dikdörtgen..silindir)
    }

    internal static class Painter
    {
        private static FontFamily family;

        /// <summary>
        /// Created on first use and then shared; if constructing Segoe UI throws, for example when
        /// the font is absent, the generic sans-serif family is used instead.
        /// </summary>
        public static FontFamily Family
        {
            get
            {
                if (family == null)
                {
                    try { family = new FontFamily("Segoe UI"); }
                    catch { family = FontFamily.GenericSansSerif; }
                }
                return family;
            }
        }

        /// <summary>
        /// True for the kinds whose whole point list forms the stroke, as opposed to the figures
        /// built from the end points only.
        /// </summary>
        public static bool Freehand(Tool t) { return t == Tool.Pen || t == Tool.Marker || t == Tool.Eraser; }

        /// <summary>
        /// Texture painted by eraser strokes; it is assigned outside this class, and while it is
        /// null eraser strokes draw nothing.
        /// </summary>
        public static TextureBrush EraseBrush;

        public static void Draw(Graphics g, Shape s)
        {
            // Antialiasing is set on the caller's Graphics before anything else and stays set
            // after return.
            g.SmoothingMode = SmoothingMode.AntiAlias;
            if (s.Pts.Count == 0) return;
            Point first = s.Pts[0];
            Point last = s.Pts[s.Pts.Count - 1];

            switch (s.Kind)
            {
                case Tool.Eraser:
                {
                    if (EraseBrush == null) break;
                    using (Pen pen = new Pen(EraseBrush, s.Width))
                    {
                        pen.StartCap = pen.EndCap = LineCap.Round;
                        pen.LineJoin = LineJoin.Round;
                        // DrawLines needs at least two points, so a single click becomes a filled
                        // disc of diameter Width centred on the point.
                        if (s.Pts.Count == 1)
                            g.FillEllipse(EraseBrush, first.X - s.Width / 2f, first.Y - s.Width / 2f, s.Width, s.Width);
                        else
                            g.DrawLines(pen, s.Pts.ToArray());
                    }
                    break;
                }
                case Tool.Pen:
                case Tool.Marker:
                {
                    using (Pen pen = MakePen(s))
                    {
                        // The same single-point dot, sized and coloured from the pen so the
                        // marker's minimum width of 4 and its translucency apply to it too.
                        if (s.Pts.Count == 1)
                        {
                            using (SolidBrush b = new SolidBrush(pen.Color))
                                g.FillEllipse(b, first.X - pen.Width / 2f, first.Y - pen.Width / 2f, pen.Width, pen.Width);
                        }
                        else g.DrawLines(pen, s.Pts.ToArray());
                    }
                    break;
                }
                case Tool.Line:
                {
                    using (Pen pen = MakePen(s)) g.DrawLine(pen, first, last);
                    break;
                }
                case Tool.Rect:
                {
                    using (Pen pen = MakePen(s))
                    using (GraphicsPath gp = ShapePath(s.SKind, Norm(first, last)))
                    {
                        // MakePen joins corners round; kinds 0, 1, 7 and 11 are axis-aligned
                        // rectangles, so they switch to mitered joins for sharp corners, while the
                        // polygon kinds keep rounded corners.
                        if (s.SKind == 0 || s.SKind == 1 || s.SKind == 7 || s.SKind == 11)
                            pen.LineJoin = LineJoin.Miter;
                        g.DrawPath(pen, gp);
                    }
                    break;
                }
                case Tool.Arrow:
                {
                    DrawArrow(g, s.Color, s.Width, first, last);
                    break;
                }
                case Tool.Text:
                {
                    DrawText(g, s);
                    break;
                }
            }
        }

        // Oranı sabit (1:1) şekiller: kare ve daire.
        public static bool IsConstrained(int k) { return k == 1 || k == 4; }

        // --- Dikdörtgen aracının şekilleri ---
        private static void RoundRect(GraphicsPath p, float x, float y, float w, float h, float rad)
        {
            // The radius is capped at half the shorter side so opposite arcs at most meet; below a
            // 2-pixel diameter a plain rectangle is added instead. With w 100, h 40 and rad 20
            // (case 6), d is 40 and both short ends become full semicircles.
            rad = Math.Min(rad, Math.Min(w, h) / 2f);
            float d = rad * 2f;
            if (d < 2f) { p.AddRectangle(new RectangleF(x, y, w, h)); return; }
            // Corners go clockwise from top-left; the path links consecutive arcs with straight
            // edges and CloseFigure adds the final left edge.
            p.AddArc(x, y, d, d, 180, 90);
            p.AddArc(x + w - d, y, d, d, 270, 90);
            p.AddArc(x + w - d, y + h - d, d, d, 0, 90);
            p.AddArc(x, y + h - d, d, d, 90, 90);
            p.CloseFigure();
        }

        public static GraphicsPath ShapePath(int k, RectangleF r)
        {
            GraphicsPath gp = new GraphicsPath();
            // Width and height are raised to at least 2 so a click without a drag still yields a
            // small visible figure; the position is kept.
            float x = r.X, y = r.Y, w = Math.Max(2f, r.Width), h = Math.Max(2f, r.Height);
            switch (k)
            {
                case 2: // Yuvarlak köşeli dikdörtgen
                    // The corner radius is 22% of the shorter side: 100 by 50 gives radius 11.
                    RoundRect(gp, x, y, w, h, Math.Min(w, h) * 0.22f); break;
                // Both fill the given rectangle, so a circle results only when the rectangle is
                // square.
                case 3: case 4: // Elips / Daire
                    gp.AddEllipse(x, y, w, h); break;
                case 5: // Üçgen
                    gp.AddPolygon(new PointF[] { new PointF(x + w / 2f, y), new PointF(x + w, y + h), new PointF(x, y + h) }); break;
                case 6: // Başla / Bitir (oval)
                    RoundRect(gp, x, y, w, h, Math.Min(w, h) / 2f); break;
                case 8: // Karar (eşkenar dörtgen)
                    gp.AddPolygon(new PointF[] { new PointF(x + w / 2f, y), new PointF(x + w, y + h / 2f), new PointF(x + w / 2f, y + h), new PointF(x, y + h / 2f) }); break;
                case 9: // Giriş / Çıkış (paralelkenar)
                {
                    // The skew is a quarter of the width but at most 0.6 of the height, so flat
                    // shapes keep steep sides: 200 by 40 gives min(50, 24) = 24.
                    float sk = Math.Min(w * 0.25f, h * 0.6f);
                    gp.AddPolygon(new PointF[] { new PointF(x + sk, y), new PointF(x + w, y), new PointF(x + w - sk, y + h), new PointF(x, y + h) });
                    break;
                }
                case 10: // Hazırlık / Döngü (altıgen)
                {
                    // The side points reach in by 0.2 of the width, capped at half the height.
                    float sk = Math.Min(w * 0.2f, h * 0.5f);
                    gp.AddPolygon(new PointF[] {
                        new PointF(x + sk, y), new PointF(x + w - sk, y), new PointF(x + w, y + h / 2f),
                        new PointF(x + w - sk, y + h), new PointF(x + sk, y + h), new PointF(x, y + h / 2f) }); break;
                }
                case 11: // Alt işlem / Fonksiyon (çerçeveli dikdörtgen)
                {
                    // The inner bars are inset by a tenth of the width, at most 16 pixels, and
                    // each starts its own figure so it is not joined to the rectangle outline.
                    float t = Math.Min(w * 0.1f, 16f);
                    gp.AddRectangle(new RectangleF(x, y, w, h));
                    gp.StartFigure(); gp.AddLine(x + t, y, x + t, y + h);
                    gp.StartFigure(); gp.AddLine(x + w - t, y, x + w - t, y + h);
                    break;
                }
                case 12: // Belge: alt kenarı dalgalı (bezier)
                {
                    // Wave amplitude f is 12% of the height, at most 18; the sides stop at bm, and
                    // the Bezier runs right to left with control points 1.5f above and below bm,
                    // giving an S-shaped bottom edge.
                    float f = Math.Min(h * 0.12f, 18f);
                    float bm = y + h - f;
                    gp.AddLine(x, bm, x, y);
                    gp.AddLine(x, y, x + w, y);
                    gp.AddLine(x + w, y, x + w, bm);
                    gp.AddBezier(new PointF(x + w, bm), new PointF(x + w * 0.66f, bm - f * 1.5f), new PointF(x + w * 0.33f, bm + f * 1.5f), new PointF(x, bm));
                    gp.CloseFigure();
                    break;
                }
                case 13: // Veritabanı (silindir)
                {
                    // eh is half the height of each end ellipse (12% of the height, at most 26, at
                    // least 1); after the full top ellipse a second figure draws the left side,
                    // the lower half of the bottom ellipse from left to right (start 180, sweep
                    // -180) and the right side, left open so no line crosses the top ellipse.
                    float eh = Math.Min(h * 0.12f, 26f);
                    if (eh < 1f) eh = 1f;
                    gp.AddEllipse(x, y, w, eh * 2f);
                    gp.StartFigure(); gp.AddLine(x, y + eh, x, y + h - eh);
                    gp.AddArc(x, y + h - eh * 2f, w, eh * 2f, 180, -180);
                    gp.AddLine(x + w, y + h - eh, x + w, y + eh);
                    break;
                }
                // Kinds 0, 1, 7 and any index outside 2 to 13 fall back to a plain rectangle.
                default: // 0 Dikdörtgen, 1 Kare, 7 İşlem
                    gp.AddRectangle(new RectangleF(x, y, w, h)); break;
            }
            // The caller owns and must dispose the returned path.
            return gp;
        }

        // İlk nokta + imlecin bulunduğu taraflarla, kenarı ilk noktadan DIŞARI
        // büyütülmüş kare (Shift = o noktadan diyagonal çıkan kare).
        public static Point Square(Point a, Point p)
        {
            // L is the larger absolute offset, applied toward the cursor on each axis: a (10,10)
            // and p (40,25) give L 30 and (40,40); p (0,30) gives L 20 and (-10,30). A zero offset
            // counts as positive.
            int dx = p.X - a.X, dy = p.Y - a.Y;
            int L = Math.Max(Math.Abs(dx), Math.Abs(dy));
            return new Point(a.X + (dx < 0 ? -L : L), a.Y + (dy < 0 ? -L : L));
        }

        public static Rectangle Norm(Point a, Point b)
        {
            // Works for a drag in any direction: the corner is the per-axis minimum and the size
            // the absolute difference, which is zero when both points share a coordinate.
            return new Rectangle(Math.Min(a.X, b.X), Math.Min(a.Y, b.Y),
                Math.Abs(a.X - b.X), Math.Abs(a.Y - b.Y));
        }

        private static Pen MakePen(Shape s)
        {
            // The marker is drawn at alpha 110 of 255 so underlying content shows through, and is
            // at least 4 pixels wide: width 2 becomes 4.
            bool marker = s.Kind == Tool.Marker;
            Color c = marker ? Color.FromArgb(110, s.Color) : s.Color;
            float w = marker ? Math.Max(4f, s.Width) : s.Width;
            return new Pen(c, w) { StartCap = LineCap.Round, EndCap = LineCap.Round, LineJoin = LineJoin.Round };
        }

        private static void DrawArrow(Graphics g, Color c, float w, PointF a, PointF b)
        {
            float dx = b.X - a.X, dy = b.Y - a.Y;
            float len = (float)Math.Sqrt(dx * dx + dy * dy);
            // A drag shorter than one pixel has no usable direction, so nothing is drawn.
            if (len < 1f) return;
            float ux = dx / len, uy = dy / len;
            // The head length is 4.5 times the width, at least 14 and never longer than the arrow
            // itself; half is the head's half-width. Width 2 gives head 14 and half 7.7.
            float head = Math.Min(len, Math.Max(14f, w * 4.5f));
            float half = head * 0.55f;
            PointF tip = b;
            PointF baseC = new PointF(tip.X - ux * head, tip.Y - uy * head);
            // p1 and p2 lie on the perpendicular through the head's base centre, one on each side.
            PointF p1 = new PointF(baseC.X - uy * half, baseC.Y + ux * half);
            PointF p2 = new PointF(baseC.X + uy * half, baseC.Y - ux * half);
            // The shaft stops 2 pixels past the base, inside the triangle, with a flat cap, so no
            // gap shows between shaft and head.
            using (Pen pen = new Pen(c, w) { StartCap = LineCap.Round, EndCap = LineCap.Flat })
                g.DrawLine(pen, a, new PointF(baseC.X + ux * 2, baseC.Y + uy * 2));
            using (SolidBrush br = new SolidBrush(c)) g.FillPolygon(br, new PointF[] { tip, p1, p2 });
        }

        public static SizeF Measure(string text, float px)
        {
            // Uses the same bold, pixel-unit font as DrawText, with a throwaway 1x1 bitmap only to
            // obtain a Graphics, so the size matches the drawn text.
            using (Font font = new Font(Family, px, FontStyle.Bold, GraphicsUnit.Pixel))
            using (Bitmap bmp = new Bitmap(1, 1))
            using (Graphics g = Graphics.FromImage(bmp))
                return g.MeasureString(text, font, PointF.Empty, StringFormat.GenericDefault);
        }

        private static void DrawText(Graphics g, Shape s)
        {
            if (string.IsNullOrEmpty(s.Text)) return;
            SizeF sz = Measure(s.Text, s.FontPx);
            // A measured width of 120 with HAlign 1 moves the start 60 pixels left, centring the
            // text on Pts[0].
            float x = s.Pts[0].X - s.HAlign * sz.Width / 2f;
            float y = s.Pts[0].Y - s.VAlign * sz.Height / 2f;
            using (GraphicsPath gp = new GraphicsPath())
            {
                gp.AddString(s.Text, Family, (int)FontStyle.Bold, s.FontPx, new PointF(x, y), StringFormat.GenericDefault);
                // Light text gets a dark translucent outline and dark text a light one; the
                // outline is FontPx/5 wide, at least 2.5, and is stroked before the fill so the
                // fill covers its inner half.
                float bri = s.Color.GetBrightness();
                Color halo = bri > 0.6f ? Color.FromArgb(220, 0, 0, 0) : Color.FromArgb(240, 255, 255, 255);
                using (Pen hp = new Pen(halo, Math.Max(2.5f, s.FontPx / 5f)) { LineJoin = LineJoin.Round })
                    g.DrawPath(hp, gp);
                using (SolidBrush b = new SolidBrush(s.Color)) g.FillPath(b, gp);
            }
        }

        /// <summary>
        /// Display names indexed by SKind; each index matches the case for that index in ShapePath.
        /// </summary>
        public static readonly string[] ShapeNames = {
            "Dikdörtgen", "Kare", "Yuvarlak köşeli dikdörtgen", "Elips", "Daire", "Üçgen",
            "Başla / Bitir (oval)", "İşlem (dikdörtgen)", "Karar (eşkenar dörtgen)",
            "Giriş / Çıkış (paralelkenar)", "Hazırlık / Döngü (altıgen)", "Alt işlem / Fonksiyon",
            "Belge", "Veritabanı (silindir)"
        };
    }
}

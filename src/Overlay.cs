/*
 * Draws a scaled, owner-drawn toolbar button and a small set of line icons laid out on a 24-unit
 * grid. IconBtn paints, in order, a rounded background for its pulse, active or hover state, an
 * icon from CustomIcon or from Icons.Draw by IconId, a label that shrinks to fit, an optional dot
 * and a corner triangle. It raises Click itself on mouse-up. A left press that starts in the
 * bottom-right corner zone raises CornerClick instead of Click, and so does a right press when
 * HasCorner is set and a handler is attached. Both classes use Icons.RRect for rounded outlines.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace GarroNia
{
    // navy + orange round-rect icon button
    internal class IconBtn : Control
    {
        public static readonly Color Bg = Color.FromArgb(10, 31, 61);
        public static readonly Color Hover = Color.FromArgb(28, 58, 102);
        public static readonly Color LabelColor = Color.FromArgb(196, 210, 230);

        public string IconId;
        public string Label;
        public bool Active;
        public bool HasCorner;
        public bool Pulse; // highlighted state that is not "active"
        public bool Dot;   // little orange notification dot top-right
        public Action<Graphics, RectangleF, Color> CustomIcon;
        /// <summary>
        /// Scale factor, set once in the constructor; every pixel size in the button goes through
        /// Px so that it grows with it.
        /// </summary>
        readonly float S;
        bool hover;
        /// <summary>
        /// Where the last press began, so that mouse-up picks the corner action from the press
        /// point and not from the release point.
        /// </summary>
        Point down;

        public IconBtn(float scale)
        {
            S = scale;
            // click-not-focus: the button never takes focus
            SetStyle(ControlStyles.Selectable, false);
            SetStyle(ControlStyles.UserPaint | ControlStyles.SupportsTransparentBackColor
                   | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            // With standard clicks off, the Control base raises no Click of its own, and OnMouseUp
            // is the only place OnClick is called, which lets the corner zone take over a click.
            SetStyle(ControlStyles.StandardClick | ControlStyles.StandardDoubleClick, false);
            TabStop = false;
            BackColor = Bg;
            Cursor = Cursors.Hand;
            // At scale 1.5 this gives an 87 by 81 pixel button.
            Size = new Size(Px(58), Px(54));
            Margin = new Padding(Px(1));
        }
        int Px(float v) { return (int)Math.Round(v * S); }

        /// <summary>
        /// The corner zone is a square whose side is two fifths of the width, with a floor of 12
        /// pixels. A 58-wide button gets a 23-pixel zone (116 / 5 in integer math). The method is
        /// always false when HasCorner is off.
        /// </summary>
        bool InCorner(Point p) { int cz = Math.Max(12, Width * 2 / 5); return HasCorner && p.X >= Width - cz && p.Y >= Height - cz; }

        protected override void OnMouseEnter(EventArgs e) { hover = true; Invalidate(); base.OnMouseEnter(e); }
        protected override void OnMouseLeave(EventArgs e) { hover = false; Invalidate(); base.OnMouseLeave(e); }
        /// <summary>
        /// A right press with a corner handler fires CornerClick at once, anywhere on the button,
        /// and returns before base, so no MouseDown event is raised for it.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e) { down = e.Location; if (e.Button == MouseButtons.Right && HasCorner && CornerClick != null) { CornerClick(this, EventArgs.Empty); return; } base.OnMouseDown(e); }
        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            // Only a left release inside the button counts, so dragging off the button before
            // letting go cancels the click.
            if (e.Button != MouseButtons.Left || !ClientRectangle.Contains(e.Location)) return;
            if (InCorner(down) && CornerClick != null) { CornerClick(this, EventArgs.Empty); return; }
            OnClick(EventArgs.Empty);
        }
        public event EventHandler CornerClick;

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.Clear(Bg);
            g.SmoothingMode = SmoothingMode.AntiAlias;
            // The background shape is inset 2 scaled pixels on each side so the rounded corners
            // show the plain Bg around them.
            RectangleF r = new RectangleF(Px(2), Px(2), Width - Px(4), Height - Px(4));
            // Active wins over Pulse, and Pulse wins over hover. The pulse fill is orange with
            // alpha 215, so it is a little lighter than the solid active orange.
            if (Pulse && !Active)
            {
                using (GraphicsPath p = new GraphicsPath()) { Icons.RRect(p, r.X, r.Y, r.Width, r.Height, Px(7)); using (SolidBrush b = new SolidBrush(Color.FromArgb(215, 253, 127, 32))) g.FillPath(b, p); }
            }
            else if (Active || hover)
            {
                using (GraphicsPath p = new GraphicsPath()) { Icons.RRect(p, r.X, r.Y, r.Width, r.Height, Px(7)); using (SolidBrush b = new SolidBrush(Active ? Util.Orange : Hover)) g.FillPath(b, p); }
            }
            // The icon box is 22 scaled pixels square, centred horizontally and placed 7 pixels
            // from the top. The label sits below it, starting at 32.
            RectangleF box = new RectangleF((Width - Px(22)) / 2f, Px(7), Px(22), Px(22));
            if (CustomIcon != null) CustomIcon(g, box, Color.White);
            else Icons.Draw(g, IconId, box, Color.White, Math.Max(1.6f, 1.9f * S));
            if (!string.IsNullOrEmpty(Label))
            {
                // fit the label inside the button width (shrink if needed) so letters are never clipped
                float sz = 10.5f; Font f = new Font("Segoe UI", Px(sz), Active ? FontStyle.Bold : FontStyle.Regular, GraphicsUnit.Pixel);
                // The font steps down 0.5 at a time until the measured text fits within the width
                // minus 4 pixels, or the size reaches 8. Starting from 10.5, that is at most five
                // steps. Each font that is replaced is disposed before the next one is made.
                while (sz > 8f && TextRenderer.MeasureText(Label, f, Size.Empty, TextFormatFlags.NoPadding).Width > Width - Px(4))
                { f.Dispose(); sz -= 0.5f; f = new Font("Segoe UI", Px(sz), Active ? FontStyle.Bold : FontStyle.Regular, GraphicsUnit.Pixel); }
                // The using disposes whichever font the loop ended with.
                using (f)
                    TextRenderer.DrawText(g, Label, f, new Rectangle(0, Px(32), Width, Px(16)), (Active || Pulse) ? Color.White : LabelColor, TextFormatFlags.HorizontalCenter | TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding);
            }
            // The dot is hidden while Pulse is on, because the orange pulse fill would swallow it.
            if (Dot && !Pulse)
            {
                int d = Px(9);
                using (SolidBrush b = new SolidBrush(Util.Orange)) g.FillEllipse(b, Width - d - Px(6), Px(5), d, d);
                using (Pen pn = new Pen(Bg, Px(1.5f))) g.DrawEllipse(pn, Width - d - Px(6), Px(5), d, d); // halo so it reads over the icon
            }
            if (HasCorner) // orange triangle hint
            {
                int tw = Px(6), th = Px(4);
                // A right triangle with its square corner at the bottom right, inset th from both
                // edges, with legs tw long.
                Point[] tri = new Point[] { new Point(Width - th, Height - th - tw), new Point(Width - th, Height - th), new Point(Width - th - tw, Height - th) };
                // White on an active button, since an orange triangle would vanish on the orange
                // fill.
                using (SolidBrush b = new SolidBrush(Active ? Color.White : Util.Orange)) g.FillPolygon(b, tri);
            }
        }
    }

    internal static class Icons // line icons (Lucide-ish), 24x24 viewbox
    {
        /// <summary>
        /// Maps the 24-unit icon grid into box, keeping the aspect ratio and centring it, and
        /// strokes every figure of one path. An unknown id leaves the path empty, so nothing is
        /// drawn. Save and Restore undo the transforms for the caller, but SmoothingMode is set
        /// before the Save, so it stays antialiased afterwards.
        /// </summary>
        public static void Draw(Graphics g, string id, RectangleF box, Color c, float sw)
        {
            g.SmoothingMode = SmoothingMode.AntiAlias;
            GraphicsState gs = g.Save();
            // A 22 by 22 box gives sc = 22 / 24, about 0.917.
            float sc = Math.Min(box.Width, box.Height) / 24f;
            g.TranslateTransform(box.X + (box.Width - 24 * sc) / 2f, box.Y + (box.Height - 24 * sc) / 2f);
            g.ScaleTransform(sc, sc);
            // The pen width is divided by sc because the scale transform multiplies it again. For
            // example, sw 1.9 at sc 0.917 becomes about 2.07 units, which renders as 1.9 pixels.
            using (Pen pen = new Pen(c, sw / sc))
            using (GraphicsPath p = new GraphicsPath())
            {
                pen.StartCap = pen.EndCap = LineCap.Round; pen.LineJoin = LineJoin.Round;
                // StartFigure opens a new subpath so separate strokes are not joined by a
                // connecting line. Polygons and ellipses start their own figures.
                switch (id)
                {
                    case "pen": // pen
                        p.AddPolygon(new PointF[] { P(16.5f, 3.5f), P(20.5f, 7.5f), P(8, 20), P(3, 21), P(4, 16) });
                        p.StartFigure(); p.AddLine(14, 6, 18, 10); break;
                    case "line": p.AddLine(5, 19, 19, 5); break;
                    case "arrow": p.AddLine(5, 19, 19, 5); p.StartFigure(); p.AddLines(new PointF[] { P(10, 5), P(19, 5), P(19, 14) }); break;
                    case "marker": // highlighter pen
                        p.AddPolygon(new PointF[] { P(14, 3.5f), P(20.5f, 10), P(14.5f, 16), P(8, 9.5f) });
                        p.StartFigure(); p.AddLines(new PointF[] { P(9.5f, 11), P(4, 16.5f), P(4, 20), P(11.5f, 20), P(13, 18.5f) }); break;
                    case "globe":
                        p.AddEllipse(3, 3, 18, 18); p.StartFigure(); p.AddEllipse(8, 3, 8, 18); p.StartFigure(); p.AddLine(3.5f, 12, 20.5f, 12); break;
                    case "eraser": // wiping eraser
                        p.AddPolygon(new PointF[] { P(14.5f, 3.5f), P(21, 10), P(11.5f, 19.5f), P(7, 19.5f), P(3, 15.5f) });
                        p.StartFigure(); p.AddLine(8.5f, 9.5f, 15, 16); p.StartFigure(); p.AddLine(11.5f, 20.5f, 21, 20.5f); break;
                    case "text":
                        p.AddLines(new PointF[] { P(5, 7), P(5, 4.5f), P(19, 4.5f), P(19, 7) });
                        p.StartFigure(); p.AddLine(12, 4.5f, 12, 19.5f); p.StartFigure(); p.AddLine(9, 19.5f, 15, 19.5f); break;
                    case "undo": p.AddLines(new PointF[] { P(9, 14), P(4, 9), P(9, 4) }); p.StartFigure(); p.AddLine(4, 9, 14.5f, 9); p.AddArc(9, 9, 11, 11, 270, 180); p.AddLine(14.5f, 20, 11, 20); break;
                    case "ocr": // scan frame + lines
                        p.AddLines(new PointF[] { P(3, 8), P(3, 5), P(5, 3), P(8, 3) }); p.StartFigure();
                        p.AddLines(new PointF[] { P(16, 3), P(19, 3), P(21, 5), P(21, 8) }); p.StartFigure();
                        p.AddLines(new PointF[] { P(21, 16), P(21, 19), P(19, 21), P(16, 21) }); p.StartFigure();
                        p.AddLines(new PointF[] { P(8, 21), P(5, 21), P(3, 19), P(3, 16) }); p.StartFigure();
                        p.AddLine(7.5f, 9, 16.5f, 9); p.StartFigure(); p.AddLine(7.5f, 12, 14.5f, 12); p.StartFigure(); p.AddLine(7.5f, 15, 12.5f, 15); break;
                    case "search": // magnifier
                        p.AddEllipse(4, 4, 13, 13); p.StartFigure(); p.AddLine(15.5f, 15.5f, 20.5f, 20.5f); break;
                    case "print":
                        p.AddLines(new PointF[] { P(6, 9), P(6, 3), P(18, 3), P(18, 9) });
                        p.StartFigure(); p.AddLines(new PointF[] { P(6, 17.5f), P(4, 17.5f), P(2.5f, 16), P(2.5f, 10.5f), P(4, 9), P(20, 9), P(21.5f, 10.5f), P(21.5f, 16), P(20, 17.5f), P(18, 17.5f) });
                        p.StartFigure(); p.AddRectangle(new RectangleF(6, 14, 12, 7)); break;
                    case "copy":
                        RRect(p, 8, 8, 13, 13, 2.5f);
                        p.StartFigure(); p.AddLines(new PointF[] { P(4.5f, 16), P(3, 14.5f), P(3, 4.5f), P(4.5f, 3), P(14.5f, 3), P(16, 4.5f) });
                        break;
                    case "save": // download
                        p.AddLine(12, 3, 12, 15); p.StartFigure(); p.AddLines(new PointF[] { P(7, 10), P(12, 15), P(17, 10) });
                        p.StartFigure(); p.AddLines(new PointF[] { P(3, 15), P(3, 19), P(5, 21), P(19, 21), P(21, 19), P(21, 15) });
                        break;
                    case "close": p.AddLine(6, 6, 18, 18); p.StartFigure(); p.AddLine(18, 6, 6, 18); break;
                }
                // One DrawPath strokes all the figures with round caps and joins. No icon is
                // filled.
                g.DrawPath(pen, p);
            }
            g.Restore(gs);
        }
        static PointF P(float x, float y) { return new PointF(x, y); }
        /// <summary>
        /// Adds four quarter arcs of diameter 2r, clockwise from the top-left. GraphicsPath joins
        /// each arc to the next with a straight edge, and CloseFigure adds the left edge.
        /// </summary>
        public static void RRect(GraphicsPath p, float x, float y, float w, float h, float r)
        {
            float d = r * 2;
            p.AddArc(x, y, d, d, 180, 90); p.AddArc(x + w - d, y, d, d, 270, 90); p.AddArc(x + w - d, y + h - d, d, d, 0, 90); p.AddArc(x, y + h - d, d, d, 90, 90); p.CloseFigure();
        }
    }
}

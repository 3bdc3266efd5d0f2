/*
 * Shows a short confirmation over a screen area that was just copied. The window is borderless,
 * topmost, non-activating and covers exactly the given rectangle. It starts as a plain white flash
 * at 0.9 opacity, switches to the dark background with two lines of text, then fades and closes
 * itself. Play is the only entry point. A WinForms timer ticking every 40 ms drives the whole
 * sequence through the ticks counter, which both the timer handler and OnPaint read.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace GarroNia
{
    // Kopyalama onayı: kopyalanan alanın üstünde kısa bir parlama ve yazı, sonra kendiliğinden
    // solup kapanır. Odak almaz, görev çubuğunda görünmez.
    internal class CaptureToast : Form
    {
        /// <summary>
        /// Timer ticks since Play started. While it is below 3, OnPaint draws nothing, so the flash
        /// is plain white.
        /// </summary>
        private int ticks;

        private CaptureToast(Rectangle r)
        {
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.Manual;
            ShowInTaskbar = false;
            TopMost = true;
            Bounds = r;
            BackColor = Color.White;   // ilk an: parlama
            Text = T.S("Ekran görüntüsü panoya kopyalandı.");
        }

        protected override bool ShowWithoutActivation { get { return true; } }

        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams cp = base.CreateParams;
                cp.ExStyle |= 0x08000000 | 0x80 | 0x8; // WS_EX_NOACTIVATE | WS_EX_TOOLWINDOW | WS_EX_TOPMOST
                return cp;
            }
        }

        public static void Play(Rectangle screenRect)
        {
            CaptureToast f = new CaptureToast(screenRect);
            Timer t = new Timer { Interval = 40 };
            t.Tick += delegate
            {
                f.ticks++;
                // Tick 3 comes about 120 ms in. Invalidate is needed so that OnPaint now draws the
                // text over the new background.
                if (f.ticks == 3) { f.BackColor = FlatBtn.Bg; f.Invalidate(); }
                // About a second in all: the flash, then the fade.
                if (f.ticks > 5) f.Opacity = Math.Max(0, 1 - (f.ticks - 5) / 20.0);
                // Opacity stays 0.9 through tick 5. It is then 0.95 at tick 6 and falls to 0.05 at
                // tick 24. Tick 25, at 25 × 40 = 1000 ms, stops and disposes the timer and closes
                // the form, so nothing keeps ticking.
                if (f.ticks >= 25) { t.Stop(); t.Dispose(); f.Close(); }
            };
            f.Opacity = 0.9;
            f.Show();
            t.Start();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            if (ticks < 3) return;
            using (Font big = new Font("Segoe UI", 20, FontStyle.Bold, GraphicsUnit.Pixel))
            using (Font small = new Font("Segoe UI", 14, FontStyle.Regular, GraphicsUnit.Pixel))
            {
                string a = T.S("Ekran görüntüsü alındı"), b = T.S("Panoya kopyalandı");
                Size sa = TextRenderer.MeasureText(a, big), sb = TextRenderer.MeasureText(b, small);
                TextFormatFlags c = TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter;
                Rectangle r = ClientRectangle;
                // The two-line layout needs the bold line's width plus 16 px, and both line
                // heights plus 16 px. A smaller area, such as a 40-by-30 selection, gets only the
                // single short label in orange.
                if (sa.Width + 16 > r.Width || sa.Height + sb.Height + 16 > r.Height)
                    TextRenderer.DrawText(e.Graphics, T.S("Kopyalandı"), small, r, Util.Orange, c);
                else
                {
                    int top = (r.Height - sa.Height - sb.Height) / 2;
                    TextRenderer.DrawText(e.Graphics, a, big, new Rectangle(0, top, r.Width, sa.Height), Color.White, c);
                    TextRenderer.DrawText(e.Graphics, b, small, new Rectangle(0, top + sa.Height, r.Width, sb.Height), Util.Orange, c);
                }
            }
        }
    }
}

/*
 * Shows a startup window while optional work runs on a background thread, and keeps it up for a
 * minimum time. RunWhile starts the worker and then runs a message loop on the splash. A 50 ms
 * timer polls the elapsed time and whether the worker is alive, and closes the form once both
 * conditions hold, which ends Application.Run. All layout sizes go through Px, which scales design
 * pixels by the screen DPI over 96.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Threading;
using System.Windows.Forms;

namespace GarroNia
{
    // Açılış penceresi: iş arka planda sürerken logo, "hazırlanıyor" ve sürüm gösterilir.
    internal class SplashForm : Form
    {
        private readonly float S;
        private readonly Bitmap logo;

        private SplashForm()
        {
            using (Graphics sc = Graphics.FromHwnd(IntPtr.Zero))
                S = Math.Max(1f, sc.DpiX / 96f);
            logo = Util.LogoScaled(Px(40));
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.CenterScreen;
            ShowInTaskbar = false;
            TopMost = true;
            BackColor = FlatBtn.Bg;
            ClientSize = new Size(Px(420), Px(230));
            Text = Program.AppName;
        }

        private int Px(float v) { return (int)Math.Round(v * S); }

        /// <summary>
        /// Shows the splash while work runs on a background thread (work may be null) and returns
        /// once work has finished and at least minMs milliseconds have passed.
        /// </summary>
        public static void RunWhile(Action work, int minMs)
        {
            Thread worker = null;
            if (work != null) { worker = new Thread(() => work()); worker.IsBackground = true; worker.Start(); }
            Stopwatch sw = Stopwatch.StartNew();
            using (SplashForm f = new SplashForm())
            using (System.Windows.Forms.Timer t = new System.Windows.Forms.Timer())
            {
                t.Interval = 50;
                t.Tick += delegate
                {
                    // The condition is checked only on ticks, so closing can trail the later of
                    // the two events by up to 50 ms. For example, with minMs 800 and work done at
                    // 300 ms, the window closes at about 800 to 850 ms.
                    if (sw.ElapsedMilliseconds >= minMs && (worker == null || !worker.IsAlive)) { t.Stop(); f.Close(); }
                };
                t.Start();
                Application.Run(f);
            }
            // Join makes sure the work has finished before the caller continues, even if the
            // window closed by a route other than this timer.
            if (worker != null) worker.Join();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            // The navy logo sits on a light pill, as the picker's badge does.
            Rectangle pill = new Rectangle((ClientSize.Width - logo.Width) / 2 - Px(16), Px(36), logo.Width + Px(32), logo.Height + Px(16));
            using (GraphicsPath p = new GraphicsPath())
            {
                Icons.RRect(p, pill.X, pill.Y, pill.Width, pill.Height, pill.Height / 2f);
                g.FillPath(Brushes.White, p);
            }
            g.DrawImage(logo, new Rectangle(pill.X + Px(16), pill.Y + Px(8), logo.Width, logo.Height));
            using (Font f = new Font("Segoe UI", Px(16), FontStyle.Regular, GraphicsUnit.Pixel))
                TextRenderer.DrawText(g, T.S("Program kullanılmaya hazırlanıyor"), f,
                    new Rectangle(0, Px(124), ClientSize.Width, Px(28)), Color.White, TextFormatFlags.HorizontalCenter);
            using (Font f = new Font("Segoe UI", Px(12), FontStyle.Regular, GraphicsUnit.Pixel))
                TextRenderer.DrawText(g, T.S("Sürüm ") + Installer.Mine, f,
                    new Rectangle(0, Px(160), ClientSize.Width, Px(20)), IconBtn.LabelColor, TextFormatFlags.HorizontalCenter);
            using (SolidBrush b = new SolidBrush(Util.Orange))
                g.FillRectangle(b, 0, ClientSize.Height - Px(4), ClientSize.Width, Px(4));
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            base.OnFormClosed(e);
            // The form owns the logo bitmap, so it disposes it when closed.
            logo.Dispose();
        }
    }
}

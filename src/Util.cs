/*
 * Shared helpers for brand colours, the mark and logo bitmaps, the watermark stamped onto
 * captures, forcing a window to the foreground, capturing the virtual screen, naming and
 * formatting saved files, and a cached package check. DrawMark is the one painter behind the icon,
 * the logo and, through the logo, the watermark. Its proportions are fractions of the target
 * rectangle's width, so it scales to any size.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

namespace GarroNia
{
    // Ortak yardımcılar: renkler, simge ve logo, ekran yakalama, dosya adı ve biçim.
    internal static class Util
    {
        public static readonly Color Orange = Color.FromArgb(253, 127, 32);
        public static readonly Color OrangeHover = Color.FromArgb(255, 152, 72);
        private static readonly Color Navy = Color.FromArgb(10, 31, 61);

        [DllImport("kernel32.dll")] static extern int GetCurrentPackageFullName(ref int length, StringBuilder name);
        [DllImport("kernel32.dll")] static extern uint GetCurrentThreadId();
        [DllImport("user32.dll")] static extern IntPtr GetForegroundWindow();
        [DllImport("user32.dll")] static extern uint GetWindowThreadProcessId(IntPtr h, IntPtr pid);
        [DllImport("user32.dll")] static extern bool AttachThreadInput(uint a, uint b, bool attach);
        [DllImport("user32.dll")] static extern bool BringWindowToTop(IntPtr h);
        [DllImport("user32.dll")] static extern bool SetForegroundWindow(IntPtr h);

        /// <summary>
        /// Null until IsPackaged is first read. After that the first answer is reused.
        /// </summary>
        private static bool? packaged;

        // APPMODEL_ERROR_NO_PACKAGE (15700): paketsiz. Çağrı yoksa (eski Windows, Mono) de paketsiz.
        public static bool IsPackaged
        {
            get
            {
                if (packaged == null)
                {
                    // A zero length with a null buffer only asks for the size. Any result other
                    // than 15700 counts as packaged, including the insufficient-buffer error a
                    // packaged process gets. A missing entry point lands in the catch, and either
                    // way the call happens once.
                    try { int len = 0; packaged = GetCurrentPackageFullName(ref len, null) != 15700; }
                    catch { packaged = false; }
                }
                return packaged.Value;
            }
        }

        // Simge: lacivert yuvarlak kare, turuncu vizör köşeleri.
        private static void DrawMark(Graphics g, RectangleF r)
        {
            g.SmoothingMode = SmoothingMode.AntiAlias;
            using (GraphicsPath p = new GraphicsPath())
            using (SolidBrush b = new SolidBrush(Navy))
            {
                Icons.RRect(p, r.X, r.Y, r.Width, r.Height, r.Width * 0.2f);
                g.FillPath(b, p);
            }
            // For a 30 px mark: the inset m is 6.6, each corner arm k is 6 long, and the pen is
            // max(1.5, 2.7) = 2.7 wide.
            float m = r.Width * 0.22f, k = r.Width * 0.2f;
            float l = r.X + m, t = r.Y + m, rr = r.Right - m, bt = r.Bottom - m;
            using (Pen pen = new Pen(Orange, Math.Max(1.5f, r.Width * 0.09f)) { StartCap = LineCap.Round, EndCap = LineCap.Round, LineJoin = LineJoin.Round })
            {
                g.DrawLines(pen, new[] { new PointF(l, t + k), new PointF(l, t), new PointF(l + k, t) });
                g.DrawLines(pen, new[] { new PointF(rr - k, t), new PointF(rr, t), new PointF(rr, t + k) });
                g.DrawLines(pen, new[] { new PointF(rr, bt - k), new PointF(rr, bt), new PointF(rr - k, bt) });
                g.DrawLines(pen, new[] { new PointF(l + k, bt), new PointF(l, bt), new PointF(l, bt - k) });
            }
            // The white dot is 18% of the width across, centred in the rectangle: 5.4 px for a 30
            // px mark.
            float d = r.Width * 0.18f;
            g.FillEllipse(Brushes.White, r.X + (r.Width - d) / 2f, r.Y + (r.Height - d) / 2f, d, d);
        }

        public static Icon MakeIcon()
        {
            using (Bitmap b = new Bitmap(32, 32, PixelFormat.Format32bppArgb))
            {
                // A 30 px square inset by 1 keeps the antialiased rounded edge inside the 32 px
                // bitmap.
                using (Graphics g = Graphics.FromImage(b)) DrawMark(g, new RectangleF(1, 1, 30, 30));
                return Icon.FromHandle(b.GetHicon());
            }
        }

        // Logo: simge + "GarroNia" yazısı, verilen piksel yüksekliğinde.
        public static Bitmap LogoScaled(int height)
        {
            // Heights below 8 are raised to 8.
            height = Math.Max(8, height);
            using (Font f = new Font(Painter.Family, height * 0.62f, FontStyle.Bold, GraphicsUnit.Pixel))
            {
                SizeF ts = Painter.Measure(Program.AppName, height * 0.62f);
                // For height 40: the text is 24.8 px, the gap is 10, and the bitmap width is 40 +
                // 10 + the rounded-up text width. The mark gets a (height − 1) square so its
                // antialiased edge is not clipped.
                int gap = Math.Max(2, height / 4);
                Bitmap b = new Bitmap(height + gap + (int)Math.Ceiling(ts.Width), height, PixelFormat.Format32bppArgb);
                using (Graphics g = Graphics.FromImage(b))
                {
                    DrawMark(g, new RectangleF(0, 0, height - 1, height - 1));
                    g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
                    using (SolidBrush nb = new SolidBrush(Navy))
                        g.DrawString(Program.AppName, f, nb, height + gap, (height - ts.Height) / 2f, StringFormat.GenericDefault);
                }
                return b;
            }
        }

        // İmza: açık bir hap üzerinde logo, görüntünün sağ alt köşesinde.
        public static void DrawWatermark(Bitmap b)
        {
            // The logo height is a fourteenth of the shorter side, clamped to 12..40. A 1920×1080
            // capture gives 77, so 40. A 280×140 capture gives 10, so 12.
            int h = Math.Max(12, Math.Min(40, Math.Min(b.Width, b.Height) / 14));
            using (Bitmap logo = LogoScaled(h))
            using (Graphics g = Graphics.FromImage(b))
            {
                int pad = h / 2, margin = Math.Max(2, h / 3);
                // With h 40: pad is 20 and margin is 13. The pill is logo width + 40 wide and 60
                // high. Its right and bottom edges sit 13 px inside the image's right and bottom.
                Rectangle pill = new Rectangle(b.Width - logo.Width - pad * 2 - margin, b.Height - h - pad - margin, logo.Width + pad * 2, h + pad);
                g.SmoothingMode = SmoothingMode.AntiAlias;
                using (GraphicsPath p = new GraphicsPath())
                using (SolidBrush wb = new SolidBrush(Color.FromArgb(225, 255, 255, 255)))
                {
                    Icons.RRect(p, pill.X, pill.Y, pill.Width, pill.Height, pill.Height / 2f);
                    g.FillPath(wb, p);
                }
                // The logo is inset by pad horizontally and pad/2 vertically. Since the pill is h
                // + pad high, this centres it vertically.
                g.DrawImage(logo, new Rectangle(pill.X + pad, pill.Y + pad / 2, logo.Width, logo.Height));
            }
        }

        public static void ForceForeground(IntPtr handle)
        {
            // Ön plan başka bir iş parçacığındaysa girdisine bağlanmadan SetForegroundWindow reddedilir.
            uint fg = 0, me = 0;
            try { fg = GetWindowThreadProcessId(GetForegroundWindow(), IntPtr.Zero); } catch { }
            try { me = GetCurrentThreadId(); } catch { }
            bool attached = false;
            try { if (fg != 0 && me != 0 && fg != me) attached = AttachThreadInput(me, fg, true); } catch { }
            try { BringWindowToTop(handle); } catch { }
            try { SetForegroundWindow(handle); } catch { }
            // Detaches only if the attach succeeded, so the two threads' input does not stay
            // joined.
            try { if (attached) AttachThreadInput(me, fg, false); } catch { }
        }

        // Tüm monitörleri kapsayan sanal ekran; (0,0) sanal ekranın sol üst köşesidir.
        public static Bitmap CaptureVirtual()
        {
            // The virtual screen's origin can be negative when monitors lie left of or above the
            // primary. For bounds (−1920, 0, 3840, 1080), screen point (−1920, 0) becomes pixel
            // (0, 0) and screen (0, 0) becomes pixel (1920, 0).
            Rectangle vs = SystemInformation.VirtualScreen;
            Bitmap b = new Bitmap(vs.Width, vs.Height, PixelFormat.Format32bppArgb);
            using (Graphics g = Graphics.FromImage(b))
                g.CopyFromScreen(vs.Location, Point.Empty, vs.Size);
            return b;
        }

        public static string NewFileName(string ext)
        {
            // Invariant culture fixes the digits and separators. Hyphens stand in for colons,
            // which are not allowed in Windows file names.
            return Program.AppName + "_" + DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss", CultureInfo.InvariantCulture) + ext;
        }

        public static Bitmap To24(Bitmap b)
        {
            // Returns a new bitmap that the caller must dispose. The source bitmap b is left
            // unchanged.
            Bitmap c = new Bitmap(b.Width, b.Height, PixelFormat.Format24bppRgb);
            using (Graphics g = Graphics.FromImage(c))
                g.DrawImage(b, new Rectangle(0, 0, b.Width, b.Height), new Rectangle(0, 0, b.Width, b.Height), GraphicsUnit.Pixel);
            return c;
        }

        public static ImageFormat FormatFor(string fileName)
        {
            // The extension is lower-cased, so ".BMP" still maps to Bmp. Anything else, such as
            // ".gif" or no extension, falls back to PNG.
            switch (Path.GetExtension(fileName).ToLowerInvariant())
            {
                case ".jpg": case ".jpeg": return ImageFormat.Jpeg;
                case ".bmp": return ImageFormat.Bmp;
                default: return ImageFormat.Png;
            }
        }

        public static void OpenStartupSettings()
        {
            // The ms-settings URI is opened through the shell. If that fails, nothing happens.
            try { Process.Start("ms-settings:startupapps"); } catch { }
        }
    }
}

/*
 * Shows a captured screenshot across the whole virtual screen, lets the user drag out a selection
 * and draw on it, and then copies, saves, prints or image-searches the crop, or reads text from
 * it. The mouse handlers work as a small state machine through the drag field: they create, move
 * or resize the selection, or record the shape being drawn. Most visual changes go through InvSel,
 * so only the old and new selection areas repaint. OnPaint layers the dimmed background, the raw
 * screenshot inside the selection, the shapes, the handles and a size label. Text recognition runs
 * on a thread-pool thread and posts its result back only if the ocrSeq counter still matches.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Printing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Timer = System.Windows.Forms.Timer;

namespace GarroNia
{
    /// <summary>
    /// Takes ownership of the screenshot passed in: OnFormClosed disposes it together with the
    /// dimmed copy and the static erase brush built from it. All geometry is in client coordinates
    /// of a form that spans the virtual screen, so converting to screen coordinates adds Left and
    /// Top, which can be negative when a monitor sits left of or above the primary one.
    /// </summary>
    internal class OverlayForm : Form
    {
        /// <summary>
        /// Besides being cropped for output and OCR, the same bitmap is the texture behind
        /// Painter.EraseBrush, which is why it must outlive every paint until the form closes.
        /// </summary>
        private readonly Bitmap shot;      // orijinal ekran - buradan kırpar ve örnekler
        /// <summary>
        /// Built once in the constructor as the screenshot with black at alpha 120 of 255 laid over
        /// it; OnPaint copies from it for every clipped area before the selection is drawn on top.
        /// </summary>
        private readonly Bitmap dim;       // seçimin dışı karartılmış hali - bir kez üretilir
        /// <summary>
        /// Shared settings object that is read and written throughout; handlers such as language,
        /// panel pinning and panel dragging call st.Save at once, while widths, color and font size
        /// only change values here.
        /// </summary>
        private readonly Settings st;

        // Ekran ölçeği (96 dpi = 1). Vektör çizimler bununla büyütülür.
        private readonly float S;
        /// <summary>
        /// Optional callback taking a title and a message, called after a successful save and after
        /// a search; every call site checks it for null, so it may stay unset.
        /// </summary>
        public Action<string, string> Notify;

        /// <summary>
        /// Which left-button gesture is in progress: set in OnMouseDown or StartNewSel, read by
        /// OnMouseMove, and reset to None at the start of OnMouseUp before the finished gesture is
        /// handled.
        /// </summary>
        private enum Drag { None, NewSel, Move, Resize, Draw }

        /// <summary>
        /// Current selection in client coordinates; it only counts as visible while hasSel is true
        /// or a new selection is being dragged, a test that OnPaint and InvSel both repeat.
        /// </summary>
        private Rectangle sel;
        /// <summary>
        /// Index 0 to 7 into the Handles array, clockwise from top-left; meaningful only while drag
        /// is Resize.
        /// </summary>
        private int handle = -1;
        private bool hasSel;
        private Drag drag = Drag.None;
        /// <summary>
        /// Pointer position where a Move, Resize or NewSel started; moves are computed from it and
        /// selStart, not from the previous mouse event.
        /// </summary>
        private Point dStart;
        /// <summary>
        /// Last clamped pointer position; drives the crosshair, the eraser ring, the monitor picked
        /// by Ctrl+A, and its old value tells OnMouseMove which strips to repaint.
        /// </summary>
        private Point mouse;
        /// <summary>
        /// Selection as it was when Move or Resize began; OnMouseUp restores it if the result is
        /// under 4 pixels wide or high, and compares against it to decide whether OCR must rerun.
        /// </summary>
        private Rectangle selStart;
        /// <summary>
        /// InvSel repaints the grown area of this rectangle together with the new one, so the
        /// previous outline, handles and label get erased.
        /// </summary>
        private Rectangle lastSelPainted = Rectangle.Empty; // en son boyanan seçim

        /// <summary>
        /// Tool.None means dragging inside the selection moves it instead of drawing.
        /// </summary>
        private Tool tool = Tool.None;
        private Color color;

        /// <summary>
        /// Committed annotations in drawing order, drawn in OnPaint and again in RenderFinal; Undo
        /// pops from the end into redo.
        /// </summary>
        private List<Shape> shapes = new List<Shape>();
        /// <summary>
        /// Shape being drawn during a Draw drag; it is painted over the committed shapes and only
        /// joins them in OnMouseUp if kept.
        /// </summary>
        private Shape cur;
        /// <summary>
        /// Redo stack fed by Undo; AddShape clears it, so any new shape or committed text ends the
        /// redo chain.
        /// </summary>
        private List<Shape> redo = new List<Shape>();

        /// <summary>
        /// Live text box for typing a label; it is non-null only between StartText and RemoveEdit,
        /// and editShape is the Shape added if the text is committed.
        /// </summary>
        private TextBox edit;
        private Shape editShape;

        private FlowLayoutPanel toolBar, actionBar;
        private Panel ocrPanel;
        private TextBox ocrBox;
        private Label ocrTitle;
        /// <summary>
        /// Generation counter for recognition runs: RunOcr, StartNewSel, clearing the selection
        /// with a right click and closing the form all increment it, and a worker result is applied
        /// only if the number it captured still equals this value.
        /// </summary>
        private int ocrSeq;

        /// <summary>
        /// Whether the recognized-text panel is shown; while hidden, the text button pulses during
        /// a run and may show a dot once text exists.
        /// </summary>
        private bool ocrVisible;
        private IconBtn ocrBtn;
        private Button ocrCopyBtn, ocrCloseBtn;
        /// <summary>
        /// True only after the latest run produced non-blank text; it decides whether the button's
        /// dot is shown.
        /// </summary>
        private bool ocrHasText;
        /// <summary>
        /// Created on the first StartPulse and reused; pulseTicks counts its ticks so the blink
        /// stops after three.
        /// </summary>
        private Timer pulseTimer;
        private int pulseTicks;
        private IconBtn colorBtn;
        /// <summary>
        /// Short message appended to the size label; flashTimer clears it after 1400 ms.
        /// </summary>
        private string flash;
        /// <summary>
        /// Created lazily by LabelFont and kept for the form's lifetime.
        /// </summary>
        private Font labelFont;

        private static readonly Color Accent = Util.Orange;
        /// <summary>
        /// Logo for the corner badge, made on the first BadgeRect call; if Util.LogoScaled gives
        /// null the badge is never drawn.
        /// </summary>
        private Bitmap badgeLogo;
        /// <summary>
        /// State for dragging the text panel: the start pointer position is in screen coordinates
        /// and the start panel location is in client coordinates, so only their difference is
        /// mixed.
        /// </summary>
        private bool ocrDragging;
        private Point ocrDragStart, ocrPanelStart;
        /// <summary>
        /// True only after the user clicks into the recognized-text box; ProcessCmdKey uses it to
        /// tell a deliberate click from focus the box took by itself.
        /// </summary>
        private bool ocrUserFocus;
        /// <summary>
        /// ToggleOcr compares this with sel so reopening the panel for an unchanged selection shows
        /// the earlier result instead of running again.
        /// </summary>
        private Rectangle ocrForSel = Rectangle.Empty;  // OCR hangi seçim için koştu
        /// <summary>
        /// Placed on the monitor under the cursor at the first paint that asks for it, and never
        /// moved afterwards.
        /// </summary>
        private Rectangle badgeRect = Rectangle.Empty;  // boyutu sabit; ilk çizimde ölçülür
        /// <summary>
        /// Maps each drawing tool to its button so SetTool can highlight the active one; cleared
        /// and refilled whenever the bars are rebuilt.
        /// </summary>
        private readonly Dictionary<Tool, IconBtn> toolButtons = new Dictionary<Tool, IconBtn>();
        private readonly ToolTip tips = new ToolTip();
        private readonly Timer flashTimer = new Timer();

        /// <summary>
        /// Indexed by handle number in the order Handles returns: corners 0, 2, 4 and 6 get
        /// diagonal resize cursors, edge midpoints 1, 3, 5 and 7 get straight ones, e.g. handle 2
        /// (top-right) shows the NE-SW arrow.
        /// </summary>
        private static readonly Cursor[] HandleCursors = {
            Cursors.SizeNWSE, Cursors.SizeNS, Cursors.SizeNESW, Cursors.SizeWE,
            Cursors.SizeNWSE, Cursors.SizeNS, Cursors.SizeNESW, Cursors.SizeWE };

        /// <summary>
        /// The drawing color starts from the saved ARGB value, and both toolbars and the text panel
        /// are built hidden until a selection exists.
        /// </summary>
        public OverlayForm(Bitmap shot, Settings st)
        {
            this.shot = shot;
            this.st = st;
            color = Color.FromArgb(st.ColorArgb);

            // Scale is the horizontal desktop DPI over 96, never below 1: 144 dpi gives 1.5 and
            // 120 dpi gives 1.25, while a DPI under 96 still yields 1 so nothing shrinks.
            using (Graphics sc = Graphics.FromHwnd(IntPtr.Zero))
                S = Math.Max(1f, sc.DpiX / 96f);

            // Silgi, çizimin altındaki orijinal ekranı geri boyar
            Painter.EraseBrush = new TextureBrush(shot, WrapMode.Clamp);

            // Seçimin dışında gösterilen karartılmış zemin
            dim = new Bitmap(shot.Width, shot.Height, PixelFormat.Format32bppPArgb);
            // Copy the screenshot, then cover it with translucent black to form the dimmed
            // backdrop shown outside the selection.
            using (Graphics g = Graphics.FromImage(dim))
            {
                g.DrawImageUnscaled(shot, 0, 0);
                using (var d = new SolidBrush(Color.FromArgb(120, 0, 0, 0)))
                    g.FillRectangle(d, 0, 0, dim.Width, dim.Height);
            }

            // A borderless, topmost window without a taskbar entry that covers every monitor at
            // once.
            Text = "GarroNia";
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.Manual;
            ShowInTaskbar = false;
            TopMost = true;
            KeyPreview = true;
            Bounds = SystemInformation.VirtualScreen;
            Cursor = Cursors.Cross;

            // Opaque and AllPaintingInWmPaint skip background erasing, so OnPaint must cover every
            // pixel of its clip rectangle itself, which the SourceCopy draw of the dimmed backdrop
            // does.
            SetStyle(ControlStyles.UserPaint | ControlStyles.Opaque
                     | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            // Mono's double buffer shows an Opaque form one paint late, so there it paints directly.
            if (Type.GetType("Mono.Runtime") != null) SetStyle(ControlStyles.OptimizedDoubleBuffer, false);

            // One-shot timer: the first tick stops it, clears the flash text and repaints the
            // label area; SetFlash restarts it, so each new message gets the full 1.4 seconds.
            flashTimer.Interval = 1400;
            flashTimer.Tick += (a, b) => { flashTimer.Stop(); flash = null; InvSel(); };

            BuildToolbars();
            BuildOcrPanel();
        }

        /// <summary>
        /// Blinks the text button while a hidden-panel recognition runs; Pulse starts true and
        /// flips on each 380 ms tick, ending false after the third tick (about 1.1 s), when the dot
        /// is set if text has already arrived.
        /// </summary>
        private void StartPulse()
        {
            // With the panel already open, results appear there, so no blink is needed.
            if (ocrBtn == null || ocrVisible) return;
            if (pulseTimer == null)
            {
                pulseTimer = new Timer();
                pulseTimer.Interval = 380;
                pulseTimer.Tick += (a, b) =>
                {
                    pulseTicks++;
                    ocrBtn.Pulse = !ocrBtn.Pulse;
                    if (pulseTicks >= 3) { pulseTimer.Stop(); ocrBtn.Pulse = false;
                        ocrBtn.Dot = ocrHasText; }
                    ocrBtn.Invalidate();
                };
            }
            // Stopping before starting restarts the interval and the tick count, so a new run
            // always gets three fresh ticks and any old dot is hidden meanwhile.
            pulseTicks = 0; ocrBtn.Dot = false; ocrBtn.Pulse = true; ocrBtn.Invalidate();
            pulseTimer.Stop(); pulseTimer.Start();
        }

        /// <summary>
        /// Stops the blink at once; the dot stays only when keepDot is true, text exists and the
        /// panel is hidden, so error and empty results pass false to clear it.
        /// </summary>
        private void StopPulse(bool keepDot)
        {
            if (pulseTimer != null) pulseTimer.Stop();
            if (ocrBtn == null) return;
            ocrBtn.Pulse = false;
            ocrBtn.Dot = keepDot && ocrHasText && !ocrVisible;
            ocrBtn.Invalidate();
        }

        /// <summary>
        /// Converts a 96-dpi length to screen pixels with the default to-even rounding: at S = 1.5,
        /// Px(10) is 15 and Px(7) is 10, since 10.5 rounds to 10.
        /// </summary>
        private int Px(float v) { return (int)Math.Round(v * S); }

        /// <summary>
        /// Bounds are reset once the window exists, and the window is pulled to the foreground and
        /// focused so keyboard shortcuts reach it; mouse is seeded with the cursor so the first
        /// crosshair appears in the right place.
        /// </summary>
        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            // Çoklu ekranda ekrana sığmayan parça kırpılmasın
            Bounds = SystemInformation.VirtualScreen;
            Util.ForceForeground(Handle);
            Activate();
            Focus();
            mouse = PointToClient(Cursor.Position);
        }

        /// <summary>
        /// The chosen color is written back to the settings object but not saved to disk here; the
        /// static erase brush is disposed and set to null so Painter no longer holds the disposed
        /// screenshot.
        /// </summary>
        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            base.OnFormClosed(e);
            ocrSeq++;   // geç gelen OCR sonuçları kapalı form üzerinde asla çalışmasın
            st.ColorArgb = color.ToArgb();
            flashTimer.Dispose();
            if (pulseTimer != null) pulseTimer.Dispose();
            shot.Dispose(); dim.Dispose();
            if (Painter.EraseBrush != null)
            { Painter.EraseBrush.Dispose(); Painter.EraseBrush = null; }
            if (badgeLogo != null) badgeLogo.Dispose();
        }

        /// <summary>
        /// Creates a hidden, auto-sizing panel with scaled padding and adds it to the form;
        /// LayoutBars later positions and shows it.
        /// </summary>
        private FlowLayoutPanel MakeBar(FlowDirection dir)
        {
            var p = new FlowLayoutPanel();
            p.FlowDirection = dir;
            p.WrapContents = false;
            p.AutoSize = true;
            p.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            p.BackColor = IconBtn.Bg;
            p.Padding = new Padding(Px(4));
            p.Visible = false;
            p.Cursor = Cursors.Default;
            // Each time the auto-sized bar changes size its rounded clip region is rebuilt to the
            // new size, and the previous region is disposed only after the new one is set.
            p.SizeChanged += (a, b) =>
            {
                using (var gp = new GraphicsPath())
                {
                    Icons.RRect(gp, 0, 0, p.Width, p.Height, Px(10));
                    Region old = p.Region; p.Region = new Region(gp);
                    if (old != null) old.Dispose();
                }
            };
            Controls.Add(p);
            return p;
        }

        /// <summary>
        /// Creates a scaled icon button with label, tooltip and click handler and appends it to the
        /// given bar in flow order.
        /// </summary>
        private IconBtn AddBtn(FlowLayoutPanel bar, string icon, string label, string tip, EventHandler click)
        {
            var b = new IconBtn(S);
            b.IconId = icon;
            b.Label = label;
            b.Click += click;
            tips.SetToolTip(b, tip);
            bar.Controls.Add(b);
            return b;
        }

        /// <summary>
        /// Runs from the constructor and again from RebuildBars; every caption comes through T.S,
        /// so a language change needs this rebuild. Drawing tools go in a vertical bar, output
        /// actions in a horizontal one.
        /// </summary>
        private void BuildToolbars()
        {
            toolBar = MakeBar(FlowDirection.TopDown);
            AddTool(Tool.Pen, "pen", T.S("Kalem"), T.S("Kalem (P)"));
            AddTool(Tool.Line, "line", T.S("Çizgi"), T.S("Çizgi (L)"));
            AddTool(Tool.Arrow, "arrow", T.S("Ok"),
                T.S("Ok (A) — çizince yazı kutusu açılır, boş bırakırsanız sadece ok kalır"));
            AddTool(Tool.Rect, null, T.S("Şekil"),
                T.S("Şekil (R) — dikdörtgen, daire, akış şeması…"));
            // Şekil butonunun ikonu, ister kare ister akış şeması olsun seçilen şekli gösterir
            toolButtons[Tool.Rect].CustomIcon = (g, box, c) =>
            {
                // The icon is drawn from st.ShapeKind at paint time: kinds Painter.IsConstrained
                // reports get an evenly inset box, others a wide flat box, so invalidating the
                // button is enough to show a new kind.
                RectangleF r;
                if (Painter.IsConstrained(st.ShapeKind))
                    r = RectangleF.Inflate(box, -Px(2.5f), -Px(2.5f));
                else
                    r = new RectangleF(box.X + Px(1), box.Y + Px(4),
                                       box.Width - Px(2), box.Height - Px(8));
                g.SmoothingMode = SmoothingMode.AntiAlias;
                using (GraphicsPath gp = Painter.ShapePath(st.ShapeKind, r))
                using (Pen pn = new Pen(c, Math.Max(1.6f, 1.9f * S)))
                { pn.LineJoin = LineJoin.Round; g.DrawPath(pn, gp); }
            };
            AddTool(Tool.Marker, "marker", T.S("Fosfor"), T.S("Fosforlu kalem (M)"));
            AddTool(Tool.Eraser, "eraser", T.S("Silgi"),
                T.S("Silgi (E) — üzerinden geçtiğiniz yerdeki çizimi siler"));
            AddTool(Tool.Text, "text", T.S("Yazı"), T.S("Yazı (T) — Enter: bitir, Shift+Enter: yeni satır"));
            // The color button's icon fills a circle with the current color on every paint, which
            // is why SetColor only needs to invalidate it.
            colorBtn = AddBtn(toolBar, null, T.S("Renk"), T.S("Renk (C)"), (a, b) => ShowColorMenu());
            colorBtn.CustomIcon = (g, box, c) =>
            {
                g.SmoothingMode = SmoothingMode.AntiAlias;
                RectangleF r = RectangleF.Inflate(box, -Px(2), -Px(2));
                using (SolidBrush sb = new SolidBrush(color)) g.FillEllipse(sb, r);
                using (Pen pn = new Pen(Color.White, Math.Max(1.5f, 2f * S))) g.DrawEllipse(pn, r);
            };
            AddBtn(toolBar, "undo", T.S("Geri al"),
                T.S("Geri al (Ctrl+Z) — her basışta bir adım\nİleri al: Ctrl+Y"), (a, b) => Undo());

            actionBar = MakeBar(FlowDirection.LeftToRight);
            ocrBtn = AddBtn(actionBar, "ocr", T.S("Metin"),
                T.S("Seçili alandaki metni göster / gizle (O)"), (a, b) => ToggleOcr());
            AddBtn(actionBar, "search", T.S("Ara"), T.S("Google'da benzerini ara (Ctrl+G)"), (a, b) => DoSearch());
            AddBtn(actionBar, "print", T.S("Yazdır"), T.S("Yazdır (Ctrl+P)"), (a, b) => DoPrint());
            AddBtn(actionBar, "copy", T.S("Kopyala"), T.S("Kopyala (Ctrl+C)"), (a, b) => DoCopy());
            AddBtn(actionBar, "save", T.S("Kaydet"), T.S("Kaydet (Ctrl+S)"), (a, b) => DoSave());
            // Declared first so the click lambda can capture the variable and receive the button
            // assigned on the next statement.
            IconBtn langBtn = null;
            langBtn = AddBtn(actionBar, "globe", T.S("Dil"), T.S("Dil (programın dili)"),
                (a, b) => ShowLangMenu(langBtn));
            AddBtn(actionBar, "close", T.S("Kapat"), T.S("Kapat (Esc)"), (a, b) => Close());
        }

        /// <summary>
        /// Lists each entry of T.Langs as a code plus display name and ticks the current one;
        /// choosing one saves the setting, switches T, rebuilds both bars in the new language and
        /// flashes the name.
        /// </summary>
        private void ShowLangMenu(Control b)
        {
            ContextMenuStrip m = NewMenu(Px(16), Px(16));
            foreach (string[] lg in T.Langs)
            {
                string code = lg[0];
                var it = new ToolStripMenuItem(lg[1]);
                it.Checked = T.Lang == code;
                it.Click += (a, e) =>
                {
                    st.UiLang = code;
                    st.Save();
                    T.Set(code);
                    RebuildBars();
                    SetFlash(lg[1]);
                };
                m.Items.Add(it);
            }
            m.Show(b, new Point(0, b.Height));
        }

        /// <summary>Dil değiştiğinde butonlar yeni diliyle baştan kurulur</summary>
        private void RebuildBars()
        {
            // Pending text is committed and the blink stopped before the old bars are disposed,
            // since the pulse lambda reaches ocrBtn through the field, which will point at the new
            // button.
            CommitText();
            if (pulseTimer != null) pulseTimer.Stop();
            foreach (Control c in new Control[] { toolBar, actionBar })
            { Controls.Remove(c); c.Dispose(); }
            toolButtons.Clear();
            BuildToolbars();
            SetTool(tool);
            // The new text button gets its dot state recomputed, and the text panel, which is not
            // rebuilt, only has its captions retranslated, with the title count taken from the
            // lines in the box.
            ocrBtn.Dot = ocrHasText && !ocrVisible;
            if (ocrCopyBtn != null) ocrCopyBtn.Text = T.S("Kopyala");
            if (ocrCloseBtn != null) tips.SetToolTip(ocrCloseBtn, T.S("Paneli gizle (O)"));
            if (ocrHasText) ocrTitle.Text = T.S("Algılanan metin") + " (" +
                ocrBox.Lines.Length + ")";
            else if (ocrTitle.Text.Length > 0) ocrTitle.Text = T.S("Algılanan metin");
            LayoutBars();
            Invalidate();
        }

        /// <summary>
        /// Tool buttons toggle: clicking the active tool returns to Tool.None (move mode), while
        /// the corner triangle always selects the tool and then opens its options menu.
        /// </summary>
        private void AddTool(Tool t, string icon, string label, string tip)
        {
            var b = new IconBtn(S);
            b.IconId = icon; b.Label = label; b.HasCorner = true;
            b.Click += (a, e) => SetTool(tool == t ? Tool.None : t);
            b.CornerClick += (a, e) => { SetTool(t); ShowOptions(t, b); };
            tips.SetToolTip(b, tip + T.S("\nKöşedeki turuncu üçgen (veya sağ tık): ") +
                (t == Tool.Rect ? T.S("şekil ve kalınlık") :
                 t == Tool.Text ? T.S("yazı boyutu") : T.S("kalınlık")));
            toolBar.Controls.Add(b);
            toolButtons[t] = b;
        }

        /// <summary>
        /// Widths are stored in 96-dpi pixels and multiplied by S when a shape starts; Pen and
        /// every tool without its own setting, including None and Text, share WPen.
        /// </summary>
        private float GetW(Tool t)
        {
            switch (t)
            {
                case Tool.Line: return st.WLine;
                case Tool.Arrow: return st.WArrow;
                case Tool.Rect: return st.WShape;
                case Tool.Marker: return st.WMarker;
                case Tool.Eraser: return st.WEraser;
                default: return st.WPen;
            }
        }
        private void SetW(Tool t, float v)
        {
            // Widths are kept between 1 and 60, so a wheel step from 60 stays 60 and anything
            // below 1 becomes 1.
            v = Math.Max(1, Math.Min(60, v));
            switch (t)
            {
                case Tool.Line: st.WLine = v; break;
                case Tool.Arrow: st.WArrow = v; break;
                case Tool.Rect: st.WShape = v; break;
                case Tool.Marker: st.WMarker = v; break;
                case Tool.Eraser: st.WEraser = v; break;
                default: st.WPen = v; break;
            }
        }

        /// <summary>
        /// Builds a context menu whose preview images have the given size and whose font is 13
        /// scaled pixels.
        /// </summary>
        private ContextMenuStrip NewMenu(int iw, int ih)
        {
            return new ContextMenuStrip
            {
                // Menü metinleri ekran ölçeğine göre büyür
                ImageScalingSize = new Size(iw, ih),
                Font = new Font("Segoe UI", Px(13), FontStyle.Regular, GraphicsUnit.Pixel)
            };
        }

        /// <summary>
        /// Builds a small bold gray label used as a non-clickable section title inside menus.
        /// </summary>
        private ToolStripLabel Header(string text)
        {
            return new ToolStripLabel(text)
            {
                ForeColor = Color.FromArgb(120, 120, 130),
                Font = new Font("Segoe UI", Px(11), FontStyle.Bold, GraphicsUnit.Pixel)
            };
        }

        /// <summary>Menü önizlemeleri seçilen rengi taşır; çok açık renkte gri kullanılır</summary>
        private Color IconColor()
        {
            // GetBrightness returns HSL lightness, (max + min) / 2 of the channels: white gives
            // 1.0 and switches to gray, while yellow (255, 214, 0) gives 0.5 and keeps its color.
            return color.GetBrightness() > 0.85f ? Color.FromArgb(90, 90, 100) : color;
        }

        /// <summary>
        /// Draws a horizontal sample stroke for a width menu item. The pen is v*S clamped between 1
        /// and h-2, so at S = 1 and h = 20 a 34 px marker is drawn 18 px thick; both ends are inset
        /// by half the pen plus 2 so round caps stay inside, and marker strokes use alpha 120.
        /// </summary>
        private Bitmap WidthIcon(float v, bool marker, int w, int h)
        {
            Bitmap bm = new Bitmap(w, h);
            using (Graphics g = Graphics.FromImage(bm))
            {
                g.SmoothingMode = SmoothingMode.AntiAlias;
                float pw = Math.Min(h - 2, Math.Max(1, v * S));
                Color c = marker ? Color.FromArgb(120, IconColor()) : IconColor();
                using (Pen p = new Pen(c, pw))
                {
                    p.StartCap = p.EndCap = LineCap.Round;
                    g.DrawLine(p, pw / 2f + 2, h / 2f, w - pw / 2f - 2, h / 2f);
                }
            }
            return bm;
        }

        /// <summary>
        /// Constrained shapes get a centered square of side min(w,h) - 2pw - 2, e.g. 28×22 with pw
        /// 1.6 gives 16.8; others span the width minus pen margins and 64 % of the height starting
        /// at 18 %.
        /// </summary>
        private Bitmap ShapeIcon(int k, int w, int h, Color c, float pw)
        {
            Bitmap bm = new Bitmap(w, h);
            using (Graphics g = Graphics.FromImage(bm))
            {
                g.SmoothingMode = SmoothingMode.AntiAlias;
                RectangleF r;
                if (Painter.IsConstrained(k))
                {
                    float d = Math.Min(w, h) - pw * 2 - 2;
                    r = new RectangleF((w - d) / 2f, (h - d) / 2f, d, d);
                }
                else
                {
                    r = new RectangleF(pw + 1, h * 0.18f, w - pw * 2 - 2, h * 0.64f);
                }
                using (GraphicsPath gp = Painter.ShapePath(k, r))
                using (Pen p = new Pen(c, pw)) g.DrawPath(p, gp);
            }
            return bm;
        }

        /// <summary>
        /// Marker and eraser offer four larger presets with four names, other tools five smaller
        /// ones; the item whose value is within 0.01 of the current width is ticked, and each
        /// lambda captures its own v because v is declared inside the loop.
        /// </summary>
        private void AddWidthItems(ToolStripItemCollection items, Tool t)
        {
            bool marker = t == Tool.Marker;
            bool eraser = t == Tool.Eraser;
            float[] vals = eraser ? new[] { 8f, 16f, 28f, 44f }
                         : marker ? new[] { 8f, 14f, 22f, 34f }
                         : new[] { 1f, 2f, 4f, 7f, 12f };
            string[] nm = (marker || eraser)
                ? new[] { T.S("İnce"), T.S("Orta"), T.S("Kalın"), T.S("Çok kalın") }
                : new[] { T.S("Çok ince"), T.S("İnce"), T.S("Orta"), T.S("Kalın"), T.S("Çok kalın") };
            float cur = GetW(t);
            for (int i = 0; i < vals.Length; i++)
            {
                float v = vals[i];
                var it = new ToolStripMenuItem(nm[i] + "   (" + v + " px)",
                    WidthIcon(v, marker, Px(56), Px(20)));
                it.Checked = Math.Abs(cur - v) < 0.01f;
                it.Click += (a, e) => { SetW(t, v); SetFlash(T.S("Kalınlık: ") + v); };
                items.Add(it);
            }
        }

        /// <summary>
        /// Builds one of three menus: shape kinds plus a width submenu for the shape tool, font
        /// sizes for the text tool, or width presets for every other tool.
        /// </summary>
        private void ShowOptions(Tool t, Control b)
        {
            ContextMenuStrip m;
            if (t == Tool.Rect)
            {
                m = NewMenu(Px(28), Px(22));
                m.Items.Add(Header(T.S("TEMEL ŞEKİLLER")));
                // The first six entries of Painter.ShapeNames are listed as basic shapes and the
                // rest under the flowchart heading.
                for (int i = 0; i < 6; i++) AddShapeItem(m, i);
                m.Items.Add(new ToolStripSeparator());
                m.Items.Add(Header(T.S("AKIŞ ŞEMASI (ALGORİTMA)")));
                for (int i = 6; i < Painter.ShapeNames.Length; i++) AddShapeItem(m, i);
                m.Items.Add(new ToolStripSeparator());
                var it = new ToolStripMenuItem(T.S("Çizgi kalınlığı"));
                var dd = new ToolStripDropDownMenu();
                dd.ImageScalingSize = new Size(Px(56), Px(20));
                dd.Font = m.Font;
                it.DropDown = dd;
                AddWidthItems(it.DropDownItems, Tool.Rect);
                m.Items.Add(it);
                m.Items.Add(Header(T.S("İpucu: Shift basılıyken kare / daire çizer")));
            }
            else if (t == Tool.Text)
            {
                m = NewMenu(Px(16), Px(16));
                m.Items.Add(Header(T.S("YAZI BOYUTU")));
                float[] vs = { 14f, 18f, 22f, 30f, 40f, 56f };
                string[] nms = { T.S("Çok küçük"), T.S("Küçük"), T.S("Orta"), T.S("Büyük"),
                                 T.S("Çok büyük"), T.S("Dev") };
                for (int i = 0; i < vs.Length; i++)
                {
                    float v = vs[i];
                    var it = new ToolStripMenuItem(nms[i] + "   (" + v + " px)");
                    // Each size item is shown in its own size capped at 26 so the largest choices
                    // don't stretch the menu.
                    it.Font = new Font("Segoe UI", Px(Math.Min(v, 26)), FontStyle.Bold,
                                       GraphicsUnit.Pixel);
                    it.Checked = Math.Abs(st.FontPx - v) < 0.01f;
                    it.Click += (a, e) =>
                    {
                        st.FontPx = v;
                        // With a text box open, its font is replaced right away and PositionEdit
                        // re-sizes the box around its anchor.
                        if (edit != null)
                        {
                            edit.Font = new Font(Painter.Family, v * S, FontStyle.Bold,
                                                 GraphicsUnit.Pixel);
                            PositionEdit();
                        }
                        SetFlash(T.S("Yazı boyutu: ") + v);
                    };
                    m.Items.Add(it);
                }
            }
            else
            {
                m = NewMenu(Px(56), Px(20));
                m.Items.Add(Header(t == Tool.Eraser ? T.S("SİLGİ BOYUTU") : T.S("KALINLIK")));
                AddWidthItems(m.Items, t);
            }
            // Opens the menu at the button's right edge, beside the vertical toolbar.
            m.Show(b, new Point(b.Width, 0));
        }

        /// <summary>Şekil menüsünde her girdinin yanına, seçilecek şeklin ufak bir önizlemesi
        /// konur.</summary>
        private void AddShapeItem(ContextMenuStrip m, int k)
        {
            // The preview is drawn in IconColor with a pen of at least 1.5; choosing the item
            // stores the kind, redraws the shape button and switches to the shape tool.
            var it = new ToolStripMenuItem(T.S(Painter.ShapeNames[k]),
                ShapeIcon(k, Px(28), Px(22), IconColor(), Math.Max(1.5f, 1.6f * S)));
            it.Checked = st.ShapeKind == k;
            it.Click += (a, e) =>
            {
                st.ShapeKind = k;
                UpdateShapeButton();
                SetTool(Tool.Rect);
                SetFlash(T.S(Painter.ShapeNames[k]));
            };
            m.Items.Add(it);
        }

        /// <summary>
        /// The shape button computes its icon at paint time, so a repaint is all it needs;
        /// TryGetValue just skips the call when no button is registered.
        /// </summary>
        private void UpdateShapeButton()
        {
            IconBtn b;
            if (toolButtons.TryGetValue(Tool.Rect, out b)) b.Invalidate();
        }

        /// <summary>
        /// Built once in the constructor and kept across language rebuilds: a header with grip,
        /// title, copy and close buttons above a multiline box that fills the rest of a 320×190
        /// scaled panel.
        /// </summary>
        private void BuildOcrPanel()
        {
            ocrPanel = new Panel();
            ocrPanel.BackColor = FlatBtn.Bg;
            ocrPanel.Size = new Size(Px(320), Px(190));
            ocrPanel.Padding = new Padding(Px(6));
            ocrPanel.Visible = false;
            ocrPanel.Cursor = Cursors.Default;

            var head = new Panel();
            head.Dock = DockStyle.Top; head.Height = Px(30);

            ocrTitle = new Label();
            ocrTitle.Dock = DockStyle.Fill;
            ocrTitle.ForeColor = Color.White; ocrTitle.TextAlign = ContentAlignment.MiddleLeft;
            ocrTitle.Font = new Font("Segoe UI", Px(13), FontStyle.Bold, GraphicsUnit.Pixel);
            ocrTitle.Text = T.S("Algılanan metin");

            // sürükleme işareti
            var grip = new Label();
            grip.Dock = DockStyle.Left; grip.Width = Px(18);
            grip.ForeColor = Color.FromArgb(150, 150, 160);
            grip.TextAlign = ContentAlignment.MiddleLeft;
            grip.Font = new Font("Segoe UI Symbol", Px(14), FontStyle.Bold, GraphicsUnit.Pixel);
            grip.Text = "⠇";
            head.Controls.Add(grip);
            // Header, title and grip share the drag handlers so pressing any of them moves the
            // panel; double-clicking drops the pinned position and lets LayoutBars place the panel
            // again.
            foreach (Control ctl in new Control[] { head, ocrTitle, grip })
            {
                ctl.Cursor = Cursors.SizeAll;
                ctl.MouseDown += OcrDragDown;
                ctl.MouseMove += OcrDragMove;
                ctl.MouseUp += OcrDragUp;
                ctl.DoubleClick += (a, e) =>
                {
                    st.OcrPinned = false; st.Save(); LayoutBars();
                    SetFlash(T.S("Panel otomatik yerleşime döndü"));
                };
                tips.SetToolTip(ctl, T.S("Sürükleyerek taşıyın — konum hatırlanır.\nÇift tık: otomatik yerleşime dön"));
            }

            var copyBtn = new FlatBtn();
            copyBtn.Text = T.S("Kopyala"); ocrCopyBtn = copyBtn;
            copyBtn.Font = new Font("Segoe UI", Px(12), FontStyle.Regular, GraphicsUnit.Pixel);
            copyBtn.BackColor = Accent;
            copyBtn.FlatAppearance.MouseOverBackColor = Util.OrangeHover;
            copyBtn.Dock = DockStyle.Right; copyBtn.Width = Px(74);
            copyBtn.Click += (a, e) =>
            {
                // Only non-blank text is copied; clipboard errors are swallowed and no message is
                // flashed for them.
                if (ocrBox.Text.Trim().Length > 0)
                {
                    try { Clipboard.SetText(ocrBox.Text); SetFlash(T.S("Metin panoya kopyalandı")); }
                    catch { }
                }
            };

            var closeBtn = new FlatBtn();
            closeBtn.Text = "✕";
            closeBtn.Font = new Font("Segoe UI Symbol", Px(12), FontStyle.Regular, GraphicsUnit.Pixel);
            closeBtn.Dock = DockStyle.Right; closeBtn.Width = Px(30);
            closeBtn.Click += (a, e) => ToggleOcr();
            tips.SetToolTip(closeBtn, T.S("Paneli gizle (O)"));

            ocrCloseBtn = closeBtn;
            // Docking follows z-order, so bringing the title to the front makes it dock last and
            // fill whatever the left grip and right buttons leave.
            head.Controls.Add(ocrTitle); head.Controls.Add(copyBtn); head.Controls.Add(closeBtn);
            ocrTitle.BringToFront();

            ocrBox = new TextBox();
            ocrBox.Multiline = true; ocrBox.ScrollBars = ScrollBars.Vertical;
            ocrBox.Dock = DockStyle.Fill; ocrBox.BorderStyle = BorderStyle.None;
            ocrBox.BackColor = Color.FromArgb(6, 22, 46);
            ocrBox.ForeColor = Color.FromArgb(235, 235, 235);
            ocrBox.Font = new Font("Segoe UI", Px(13), FontStyle.Regular, GraphicsUnit.Pixel);
            ocrBox.TabStop = false;
            // A deliberate click marks the box as user-focused, so letter keys type into it
            // instead of triggering shortcuts.
            ocrBox.MouseDown += (a, e) => { ocrUserFocus = true; };

            // The same rule places the box below the top-docked header: brought to the front, it
            // fills the space the header leaves.
            ocrPanel.Controls.Add(ocrBox);
            ocrPanel.Controls.Add(head);
            ocrBox.BringToFront();
            Controls.Add(ocrPanel);
        }

        /// <summary>
        /// Any open text box is committed before the switch, then every tool button's Active flag
        /// is recomputed so at most the chosen one is highlighted.
        /// </summary>
        private void SetTool(Tool t)
        {
            CommitText();
            tool = t;
            foreach (var kv in toolButtons) { kv.Value.Active = kv.Key == tool; kv.Value.Invalidate(); }
        }

        /// <summary>
        /// Offers eight preset colors with 16 px swatches plus a full color dialog seeded with the
        /// current color; every path ends in SetColor.
        /// </summary>
        private void ShowColorMenu()
        {
            var m = new ContextMenuStrip();
            Color[] cs = {
                Color.FromArgb(235, 40, 40), Color.FromArgb(255, 140, 0), Color.FromArgb(255, 214, 0),
                Color.FromArgb(40, 190, 70), Color.FromArgb(0, 132, 255), Color.FromArgb(150, 70, 230),
                Color.Black, Color.White };
            string[] names = { T.S("Kırmızı"), T.S("Turuncu"), T.S("Sarı"), T.S("Yeşil"),
                               T.S("Mavi"), T.S("Mor"), T.S("Siyah"), T.S("Beyaz") };
            for (int i = 0; i < cs.Length; i++)
            {
                Color c = cs[i];
                var bm = new Bitmap(16, 16);
                using (Graphics g = Graphics.FromImage(bm))
                {
                    using (SolidBrush b = new SolidBrush(c)) g.FillRectangle(b, 0, 0, 16, 16);
                    g.DrawRectangle(Pens.Gray, 0, 0, 15, 15);
                }
                var it = new ToolStripMenuItem(names[i], bm);
                it.Click += (a, e) => SetColor(c);
                m.Items.Add(it);
            }
            m.Items.Add(new ToolStripSeparator());
            var other = new ToolStripMenuItem(T.S("Diğer renk…"));
            other.Click += (a, e) =>
            {
                using (ColorDialog cd = new ColorDialog())
                {
                    cd.FullOpen = true; cd.Color = color;
                    if (cd.ShowDialog(this) == DialogResult.OK) SetColor(cd.Color);
                }
            };
            m.Items.Add(other);
            m.Show(colorBtn, new Point(colorBtn.Width, 0));
        }

        /// <summary>
        /// Also recolors an open text box and its pending shape, so text being typed takes the new
        /// color; the value goes into settings without saving to disk.
        /// </summary>
        private void SetColor(Color c)
        {
            color = c;
            colorBtn.Invalidate();
            st.ColorArgb = c.ToArgb();
            if (edit != null) { edit.ForeColor = c; editShape.Color = c; }
        }

        /// <summary>
        /// Toggling stops any blink and relays out the bars; recognition reruns only when the panel
        /// opens for a selection different from the last run.
        /// </summary>
        private void ToggleOcr()
        {
            ocrVisible = !ocrVisible;
            StopPulse(true);
            LayoutBars();
            if (ocrVisible && ocrForSel != sel) RunOcr();
        }

        /// <summary>Dikdörtgenin bulunduğu ekranın sınırları, form koordinatlarında</summary>
        private Rectangle MonitorClient(Rectangle r)
        {
            // Zero sizes are raised to 1 so Screen.FromRectangle gets a real area; the rectangle
            // is moved to screen coordinates and the monitor bounds back again, e.g. with Left =
            // -1920 a client x of 100 is screen x -1820.
            Screen sc = Screen.FromRectangle(new Rectangle(r.X + Left, r.Y + Top,
                                                           Math.Max(1, r.Width), Math.Max(1, r.Height)));
            Rectangle b = sc.Bounds;
            b.Offset(-Left, -Top);
            return b;
        }

        /// <summary>
        /// Hides both bars and the text panel together, as done when a drag starts or the selection
        /// is cleared.
        /// </summary>
        private void HideBars() { toolBar.Visible = actionBar.Visible = ocrPanel.Visible = false; }

        /// <summary>
        /// Places the bars around the selection on the monitor that holds it, and the text panel
        /// where it fits; with no selection everything is hidden.
        /// </summary>
        private void LayoutBars()
        {
            if (!hasSel) { HideBars(); return; }
            Rectangle mon = MonitorClient(sel);
            int gap = Px(6);

            // Çizim araçları: seçimin sağına, olmadı soluna, o da olmadı içine
            Size ts = toolBar.PreferredSize;
            // Worked case with monitor right 1920, gap 6 and a 60 px bar: a selection ending at
            // 1850 puts the bar at 1856 (ends 1916, fits); one ending at 1860 would end at 1926,
            // so the bar moves left of the selection, and if that passes the monitor's left edge
            // it goes just inside the selection's right edge.
            int tx = sel.Right + gap;
            if (tx + ts.Width > mon.Right)
            {
                tx = sel.Left - gap - ts.Width;
                if (tx < mon.Left) tx = sel.Right - ts.Width - gap;
            }
            // The bar is top-aligned with the selection, lifted if it would pass the monitor
            // bottom, and never placed above the monitor top.
            int ty = sel.Top;
            if (ty + ts.Height > mon.Bottom) ty = mon.Bottom - ts.Height - gap;
            if (ty < mon.Top) ty = mon.Top;
            toolBar.Location = new Point(tx, ty);

            Size os = actionBar.PreferredSize;
            // The action bar is right-aligned with the selection but not left of the monitor, goes
            // below it if it fits, else above, else inside its bottom edge.
            int ox = sel.Right - os.Width; if (ox < mon.Left) ox = mon.Left;
            int oy = sel.Bottom + gap;
            if (oy + os.Height > mon.Bottom)
            {
                oy = sel.Top - gap - os.Height;
                if (oy < mon.Top) oy = sel.Bottom - os.Height - gap;
            }
            actionBar.Location = new Point(ox, oy);

            toolBar.Visible = actionBar.Visible = true;

            // The candidates are tried in list order and the first that lies fully on the monitor
            // without touching either bar wins; if none fits, the last one, inside the selection,
            // is used, and the result is clamped onto the monitor.
            if (ocrVisible)
            {
                Size ps = ocrPanel.Size;
                Rectangle a = new Rectangle(toolBar.Location, ts);
                Rectangle c = new Rectangle(actionBar.Location, os);
                var cs = new List<Point>();
                cs.Add(new Point(sel.Left - gap - ps.Width, sel.Top));      // sol, seçimle hizalı
                cs.Add(new Point(a.Right + gap, sel.Top));                   // çizim çubuğunun yanı
                cs.Add(new Point(sel.Left, sel.Bottom + gap));              // alt
                cs.Add(new Point(sel.Left, c.Bottom + gap));
                cs.Add(new Point(sel.Left, sel.Top - gap - ps.Height));     // üst
                cs.Add(new Point(sel.Left + gap, sel.Bottom - ps.Height - gap)); // seçimin içi
                Point best = cs[cs.Count - 1];
                foreach (Point p in cs)
                {
                    Rectangle r = new Rectangle(p, ps);
                    if (mon.Contains(r) && !r.IntersectsWith(a) && !r.IntersectsWith(c))
                    { best = p; break; }
                }
                best.X = Math.Max(mon.Left, Math.Min(best.X, mon.Right - ps.Width));
                best.Y = Math.Max(mon.Top, Math.Min(best.Y, mon.Bottom - ps.Height));

                // Elle taşındıysa o yere dönsün (aynı ekran ve geçerliyse)
                if (st.OcrPinned)
                {
                    // A pinned position is stored in screen coordinates, converted back here, and
                    // honored only when it still overlaps a monitor, then clamped fully onto that
                    // monitor.
                    Rectangle want = new Rectangle(st.OcrX - Left, st.OcrY - Top, ps.Width, ps.Height);
                    Rectangle m2 = MonitorClient(want);
                    if (m2.IntersectsWith(want))
                    {
                        best.X = Math.Max(m2.Left, Math.Min(want.X, m2.Right - ps.Width));
                        best.Y = Math.Max(m2.Top, Math.Min(want.Y, m2.Bottom - ps.Height));
                    }
                }
                ocrPanel.Location = best;
            }
            ocrPanel.Visible = ocrVisible;
            // Keeps both bars above the text panel where they overlap.
            toolBar.BringToFront(); actionBar.BringToFront();
        }

        /// <summary>
        /// Measures the size label and places it Px(6) above the rectangle's top edge, or just
        /// inside the top edge when that would leave the monitor; x never goes left of the monitor,
        /// and an empty rectangle yields an empty label.
        /// </summary>
        private Rectangle LabelRect(Rectangle r)
        {
            if (r.IsEmpty) return Rectangle.Empty;
            string t = LabelText(r);
            Size s = TextRenderer.MeasureText(t, LabelFont);
            s.Width += Px(12); s.Height += Px(6);
            Rectangle mon = MonitorClient(r);
            int y = r.Y - s.Height - Px(6);
            if (y < mon.Top) y = r.Y + Px(6);
            int x = Math.Max(mon.Left, r.X);
            return new Rectangle(x, y, s.Width, s.Height);
        }

        /// <summary>
        /// Created on first use in 12 scaled pixels and reused for measuring and drawing.
        /// </summary>
        private Font LabelFont
        {
            get { if (labelFont == null) labelFont = new Font("Segoe UI", Px(12), FontStyle.Regular, GraphicsUnit.Pixel); return labelFont; }
        }

        /// <summary>
        /// Width and height in pixels, followed by the flash message after four spaces when one is
        /// active.
        /// </summary>
        private string LabelText(Rectangle r)
        {
            string t = r.Width + " × " + r.Height;
            if (flash != null) t += "    " + flash;
            return t;
        }

        /// <summary>
        /// Area one selection occupies on screen: inflated by Px(10) to cover the outline and
        /// handles, which stick out by half their size, then joined with the label rectangle
        /// computed from the unexpanded selection.
        /// </summary>
        private Rectangle Grow(Rectangle r)
        {
            if (r.IsEmpty) return r;
            r.Inflate(Px(10), Px(10));
            return Rectangle.Union(r, LabelRect(Rectangle.Inflate(r, -Px(10), -Px(10))));
        }

        /// <summary>
        /// Union that ignores empty rectangles, since Rectangle.Union with Empty at the origin
        /// would stretch the result to (0, 0) and repaint far too much.
        /// </summary>
        private static Rectangle U(Rectangle a, Rectangle b)
        {
            if (a.IsEmpty) return b;
            if (b.IsEmpty) return a;
            return Rectangle.Union(a, b);
        }

        /// <summary>
        /// Repaints the union of the previously painted and current selection areas and records the
        /// current one; if that area touches the badge, the badge is repainted whole so it is not
        /// left half-cleared.
        /// </summary>
        private void InvSel()
        {
            Rectangle selNow = (hasSel || drag == Drag.NewSel) ? sel : Rectangle.Empty;
            Rectangle r = U(Grow(lastSelPainted), Grow(selNow));
            lastSelPainted = selNow;
            if (r.IsEmpty) return;
            // Rozet temizlenen alanla kesişiyorsa o da yeniden çizilsin
            if (!badgeRect.IsEmpty && r.IntersectsWith(badgeRect)) r = Rectangle.Union(r, badgeRect);
            Invalidate(r);
        }

        /// <summary>
        /// Paints in layers: dimmed backdrop, raw screenshot inside the selection, shapes clipped
        /// to the selection, outline, handles, size label, badge, and with no selection the hint
        /// text and crosshair.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            Rectangle clip = e.ClipRectangle;

            // Karartılmış zemin piksel piksel kopyalanır
            g.CompositingMode = CompositingMode.SourceCopy;
            g.InterpolationMode = InterpolationMode.NearestNeighbor;
            // Nearest-neighbor sampling with half-pixel offset keeps the copy one-to-one, so
            // partial repaints leave no blurred seams.
            g.PixelOffsetMode = PixelOffsetMode.Half;
            g.DrawImage(dim, clip, clip, GraphicsUnit.Pixel);
            g.CompositingMode = CompositingMode.SourceOver;
            g.PixelOffsetMode = PixelOffsetMode.Default;

            // Same visibility rule as InvSel, so repaint areas and painted content agree.
            Rectangle s = (hasSel || drag == Drag.NewSel) ? sel : Rectangle.Empty;
            if (s.Width > 0 && s.Height > 0)
            {
                // Seçimin içi orijinal ekrandan birebir örneklenir
                Rectangle vis = Rectangle.Intersect(s, clip);
                // SourceCopy writes the screenshot pixels directly, replacing the dimmed copy
                // instead of blending over it.
                if (!vis.IsEmpty)
                {
                    g.CompositingMode = CompositingMode.SourceCopy;
                    g.DrawImage(shot, vis, vis, GraphicsUnit.Pixel);
                    g.CompositingMode = CompositingMode.SourceOver;
                }

                // Çizimler seçime kırpılarak, sınır çizgisinden önce çizilir
                GraphicsState gs = g.Save();
                // Shapes are clipped to the selection, so strokes that leave it stay hidden on
                // screen just as they are cut off in the crop.
                g.SetClip(s);
                foreach (Shape sh in shapes) Painter.Draw(g, sh);
                if (cur != null) Painter.Draw(g, cur);
                // The eraser ring is shown only while the pointer is inside the selection, with
                // the same diameter st.WEraser*S that new eraser strokes get.
                if (tool == Tool.Eraser && hasSel && sel.Contains(mouse))
                {
                    // Silginin kapsadığı alanı koyu ve açık iki çemberle göster
                    float d = st.WEraser * S;
                    g.SmoothingMode = SmoothingMode.AntiAlias;
                    using (Pen op = new Pen(Color.FromArgb(200, 0, 0, 0), 2.5f))
                        g.DrawEllipse(op, mouse.X - d / 2, mouse.Y - d / 2, d, d);
                    using (Pen ip = new Pen(Color.White, 1.2f))
                        g.DrawEllipse(ip, mouse.X - d / 2, mouse.Y - d / 2, d, d);
                }
                g.Restore(gs);

                g.SmoothingMode = SmoothingMode.None;
                // Width and height minus 1 keep the one-pixel dashed outline inside the selection
                // rectangle.
                using (Pen p = new Pen(Accent, 1)) { p.DashStyle = DashStyle.Dash; g.DrawRectangle(p, s.X, s.Y, s.Width - 1, s.Height - 1); }

                // Handles are hidden while a shape is being drawn and whenever no settled
                // selection exists.
                if (hasSel && drag != Drag.Draw)
                {
                    foreach (Rectangle h in Handles(s))
                    {
                        g.FillRectangle(Brushes.White, h);
                        using (Pen p = new Pen(Accent)) g.DrawRectangle(p, h.X, h.Y, h.Width - 1, h.Height - 1);
                    }
                }

                // The label box uses the same LabelRect that Grow includes, so its old position is
                // always repainted.
                Rectangle lr = LabelRect(s);
                using (SolidBrush b = new SolidBrush(Color.FromArgb(200, 20, 20, 24))) g.FillRectangle(b, lr);
                TextRenderer.DrawText(g, LabelText(s), LabelFont, lr, Color.White,
                    TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding);
            }

            // Rozet, seçimle çakışmıyorsa çizilir
            PaintBadge(g, clip, s);

            // With a selection, or while one is being dragged, the hint and the crosshair are left out.
            if ((s.Width <= 0 || s.Height <= 0) && drag == Drag.None)
            {
                // Boş ekranda talimat (çoklu ekranda ana ekranın ortasında)
                Rectangle pr = Screen.PrimaryScreen.Bounds;
                // Primary screen bounds shifted into client coordinates, so the hint lands on the
                // main monitor even if the form starts on another.
                pr.Offset(-Left, -Top);
                string msg = T.S("Alan seçmek için sürükleyin   •   Ctrl+A: tüm ekran   •   Esc: iptal");
                using (Font f = new Font("Segoe UI", Px(14), FontStyle.Regular, GraphicsUnit.Pixel))
                {
                    Size ms = TextRenderer.MeasureText(msg, f);
                    // Hint box centered horizontally with Px(14) padding on each side and Px(24)
                    // from the top of the primary screen.
                    Rectangle tr = new Rectangle(pr.X + (pr.Width - ms.Width) / 2 - Px(14),
                        pr.Y + Px(24), ms.Width + Px(28), ms.Height + Px(14));
                    // Most paints cover only thin strips, so the hint is skipped unless its box
                    // overlaps the clip.
                    if (tr.IntersectsWith(clip))
                    {
                        using (SolidBrush b = new SolidBrush(Color.FromArgb(210, 20, 20, 24))) g.FillRectangle(b, tr);
                        TextRenderer.DrawText(g, msg, f, tr, Color.White, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
                    }
                }
                // İmlecin konumunu gösteren noktalı artı çizgileri
                using (Pen p = new Pen(Color.FromArgb(160, 255, 255, 255), 1))
                {
                    // Dotted lines span the whole form through the pointer; OnMouseMove
                    // invalidates 3-pixel strips around the old and new positions to move them.
                    p.DashStyle = DashStyle.Dot;
                    g.DrawLine(p, 0, mouse.Y, Width, mouse.Y);
                    g.DrawLine(p, mouse.X, 0, mouse.X, Height);
                }
            }
        }

        /// <summary>Rozet, imlecin bulunduğu ekranın sağ üst köşesine yerleşir</summary>
        private Rectangle BadgeRect()
        {
            // Sized from the logo with Px(14) horizontal and Px(8) vertical padding and placed
            // Px(18) in from the top-right corner of the monitor under the cursor; the result is
            // cached so the badge never moves.
            if (badgeRect.IsEmpty)
            {
                if (badgeLogo == null) badgeLogo = Util.LogoScaled(Px(26));
                if (badgeLogo == null) return Rectangle.Empty;
                Point cur = PointToClient(Cursor.Position);
                Rectangle mon = MonitorClient(new Rectangle(cur, new Size(1, 1)));
                int pad = Px(14), gap = Px(8);
                int w = badgeLogo.Width + pad * 2, h = badgeLogo.Height + gap * 2;
                badgeRect = new Rectangle(mon.Right - w - Px(18), mon.Top + Px(18), w, h);
            }
            return badgeRect;
        }

        /// <summary>
        /// Draws a white pill with the logo centered in it, unless the badge is outside the clip or
        /// the selection overlaps it.
        /// </summary>
        private void PaintBadge(Graphics g, Rectangle clip, Rectangle selNow)
        {
            Rectangle br = BadgeRect();
            if (br.IsEmpty || !br.IntersectsWith(clip)) return;
            // An empty selection has width 0, so the badge is drawn whenever nothing is selected.
            if (selNow.Width > 0 && selNow.IntersectsWith(br)) return; // üstüne çizme
            g.SmoothingMode = SmoothingMode.AntiAlias;
            g.CompositingMode = CompositingMode.SourceOver;
            using (GraphicsPath gp = new GraphicsPath())
            {
                // Two half-circle arcs with diameter equal to the height form the rounded ends of
                // the pill.
                int rr = br.Height;
                gp.AddArc(br.X, br.Y, rr, rr, 90, 180);
                gp.AddArc(br.Right - rr, br.Y, rr, rr, 270, 180);
                gp.CloseFigure();
                using (SolidBrush b = new SolidBrush(Color.FromArgb(235, 255, 255, 255))) g.FillPath(b, gp);
            }
            g.InterpolationMode = InterpolationMode.HighQualityBicubic;
            g.DrawImage(badgeLogo, br.X + (br.Width - badgeLogo.Width) / 2,
                br.Y + (br.Height - badgeLogo.Height) / 2, badgeLogo.Width, badgeLogo.Height);
            g.SmoothingMode = SmoothingMode.None;
        }

        /// <summary>
        /// Eight squares of Px(7) centered on the corners and edge midpoints in order top-left,
        /// top, top-right, right, bottom-right, bottom, bottom-left, left; half is integer
        /// division, so 7 gives 3.
        /// </summary>
        private Rectangle[] Handles(Rectangle r)
        {
            int hs = Px(7), half = hs / 2;
            int cx = r.X + r.Width / 2, cy = r.Y + r.Height / 2;
            return new[] {
                new Rectangle(r.Left - half, r.Top - half, hs, hs), new Rectangle(cx - half, r.Top - half, hs, hs),
                new Rectangle(r.Right - half, r.Top - half, hs, hs), new Rectangle(r.Right - half, cy - half, hs, hs),
                new Rectangle(r.Right - half, r.Bottom - half, hs, hs), new Rectangle(cx - half, r.Bottom - half, hs, hs),
                new Rectangle(r.Left - half, r.Bottom - half, hs, hs), new Rectangle(r.Left - half, cy - half, hs, hs) };
        }

        /// <summary>
        /// Each handle's hit area grows by Px(4) on every side, 15 px square at S = 1; the first
        /// match wins, so on a tiny selection overlapping handles go to the lower index.
        /// </summary>
        private int HitHandle(Point p)
        {
            if (!hasSel) return -1;
            Rectangle[] hs = Handles(sel);
            for (int i = 0; i < hs.Length; i++)
            {
                Rectangle r = hs[i]; r.Inflate(Px(4), Px(4));
                if (r.Contains(p)) return i;
            }
            return -1;
        }

        /// <summary>
        /// Keeps points inside the client area so selections and strokes can't start or end off the
        /// form.
        /// </summary>
        private Point Clamp(Point p)
        {
            return new Point(Math.Max(0, Math.Min(Width - 1, p.X)), Math.Max(0, Math.Min(Height - 1, p.Y)));
        }

        /// <summary>
        /// A right click cancels any text box; with a selection it clears the selection and its
        /// shapes and bumps ocrSeq so a pending result is dropped, and without one it closes the
        /// overlay.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            Point p = Clamp(e.Location);
            if (e.Button == MouseButtons.Right)
            {
                CancelText();
                if (hasSel) { hasSel = false; shapes.Clear(); ocrSeq++; HideBars(); InvSel(); Invalidate(); }
                else Close();
                return;
            }
            if (e.Button != MouseButtons.Left) return;
            // Any click first commits pending text and returns focus to the form.
            CommitText();
            FocusOverlay();

            if (!hasSel) { StartNewSel(p); return; }
            int h = HitHandle(p);
            // Handles are tested before the inside check so a press on an edge handle resizes
            // rather than moves or draws.
            if (h >= 0) { drag = Drag.Resize; handle = h; dStart = p; selStart = sel; HideBars(); return; }
            if (sel.Contains(p))
            {
                // Holding Ctrl moves the selection even while a drawing tool is active.
                if (tool == Tool.None || (ModifierKeys & Keys.Control) != 0)
                { drag = Drag.Move; dStart = p; selStart = sel; HideBars(); return; }
                if (tool == Tool.Text) { StartText(p, 0, 0); return; }
                drag = Drag.Draw;
                // The width is converted to screen pixels here and the shape kind copied from
                // settings, so later setting changes don't alter this shape.
                cur = new Shape { Kind = tool, Color = color, Width = GetW(tool) * S,
                                  SKind = st.ShapeKind };
                cur.Pts.Add(p);
                // For tools Painter.Freehand does not report as freehand, a second point is added
                // so OnMouseMove can overwrite Pts[1] as the moving end.
                if (!Painter.Freehand(tool)) cur.Pts.Add(p);
                InvSel();
                return;
            }
            StartNewSel(p);
        }

        /// <summary>
        /// Starting a new selection bumps ocrSeq so pending recognition is discarded, hides the
        /// bars and begins from a zero-size rectangle at the pointer.
        /// </summary>
        private void StartNewSel(Point p)
        {
            ocrSeq++;
            hasSel = false;
            HideBars();
            drag = Drag.NewSel; dStart = p;
            sel = new Rectangle(p, Size.Empty);
            Invalidate();
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            Point p = Clamp(e.Location);
            Point oldM = mouse;
            mouse = p;

            switch (drag)
            {
                case Drag.NewSel:
                    // Rectangle from the anchor and current point via Painter.Norm, the same
                    // helper the resize case uses.
                    sel = Painter.Norm(dStart, p);
                    InvSel();
                    break;
                case Drag.Move:
                    // The offset comes from the drag start, and the rectangle is clamped to stay
                    // fully on the form: with form width 1920 and selection width 400, X stays
                    // between 0 and 1520.
                    Rectangle ns = selStart;
                    ns.Offset(p.X - dStart.X, p.Y - dStart.Y);
                    ns.X = Math.Max(0, Math.Min(Width - ns.Width, ns.X));
                    ns.Y = Math.Max(0, Math.Min(Height - ns.Height, ns.Y));
                    sel = ns;
                    InvSel();
                    break;
                case Drag.Resize:
                    // Each handle moves only the edges it touches: 0, 6 and 7 move the left edge,
                    // 2, 3 and 4 the right, 0, 1 and 2 the top, 4, 5 and 6 the bottom; middle
                    // handles leave the other axis untouched.
                    int l = selStart.Left, tp = selStart.Top, rr = selStart.Right, bb = selStart.Bottom;
                    if (handle == 0 || handle == 6 || handle == 7) l = p.X;
                    if (handle == 2 || handle == 3 || handle == 4) rr = p.X;
                    if (handle == 0 || handle == 1 || handle == 2) tp = p.Y;
                    if (handle == 4 || handle == 5 || handle == 6) bb = p.Y;
                    sel = Painter.Norm(new Point(l, tp), new Point(rr, bb));
                    InvSel();
                    break;
                case Drag.Draw:
                    // Freehand strokes add a point only when the pointer actually moved, and the
                    // eraser also repaints around its old and new positions so the ring follows.
                    if (Painter.Freehand(cur.Kind))
                    {
                        if (cur.Pts[cur.Pts.Count - 1] != p) cur.Pts.Add(p);
                        if (cur.Kind == Tool.Eraser) InvEraser(oldM, p);
                    }
                    else
                    {
                        // Shapes marked constrained, or any shape with Shift held, have their end
                        // point passed through Painter.Square; all other two-point tools just take
                        // the pointer.
                        if ((cur.Kind == Tool.Rect) && (Painter.IsConstrained(cur.SKind)
                            || (ModifierKeys & Keys.Shift) != 0))
                            cur.Pts[1] = Painter.Square(cur.Pts[0], p);
                        else cur.Pts[1] = p;
                    }
                    InvSel();
                    break;
                default:
                    // Without a selection only the crosshair moves, so four thin strips around its
                    // old and new lines are repainted instead of the whole screen.
                    if (!hasSel)
                    {
                        // Artı imlecinin eski ve yeni yatay/dikey çizgilerini ayrı ayrı temizle
                        Invalidate(new Rectangle(0, oldM.Y - 1, Width, 3));
                        Invalidate(new Rectangle(oldM.X - 1, 0, 3, Height));
                        Invalidate(new Rectangle(0, p.Y - 1, Width, 3));
                        Invalidate(new Rectangle(p.X - 1, 0, 3, Height));
                        Cursor = Cursors.Cross;
                        return;
                    }
                    // Cursor feedback mirrors OnMouseDown: resize cursor over handles, move cursor
                    // inside in move mode or with Ctrl, I-beam for text, otherwise a cross.
                    int hn = HitHandle(p);
                    if (hn >= 0) Cursor = HandleCursors[hn];
                    else if (sel.Contains(p))
                    {
                        if (tool == Tool.None || (ModifierKeys & Keys.Control) != 0) Cursor = Cursors.SizeAll;
                        else if (tool == Tool.Text) Cursor = Cursors.IBeam;
                        else Cursor = Cursors.Cross;
                    }
                    else Cursor = Cursors.Cross;
                    // The eraser ring is repainted as the pointer hovers, not only while erasing.
                    if (tool == Tool.Eraser) InvEraser(oldM, p);
                    break;
            }
        }

        /// <summary>
        /// Repaints a square around each point, half-size equal to the eraser radius plus Px(4) for
        /// the ring's pen: eraser 16 at S = 1 gives half-size 12, i.e. 24 px squares.
        /// </summary>
        private void InvEraser(Point a, Point b)
        {
            int d = (int)(st.WEraser * S / 2) + Px(4);
            Invalidate(new Rectangle(a.X - d, a.Y - d, d * 2, d * 2));
            Invalidate(new Rectangle(b.X - d, b.Y - d, d * 2, d * 2));
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (e.Button != MouseButtons.Left) return;
            // drag is reset before handling, so the repaints below show handles again and treat
            // the selection as settled.
            Drag d = drag; drag = Drag.None;
            switch (d)
            {
                case Drag.NewSel:
                    // A drag under 4 pixels in either direction counts as a click and leaves no
                    // selection.
                    if (sel.Width < 4 || sel.Height < 4) { hasSel = false; sel = Rectangle.Empty; Invalidate(); return; }
                    hasSel = true;
                    // With the arrow-text option on, a fresh selection with no tool chosen starts
                    // in arrow mode.
                    if (tool == Tool.None && st.ArrowText) SetTool(Tool.Arrow);
                    LayoutBars(); InvSel(); RunOcr();
                    break;
                case Drag.Move:
                case Drag.Resize:
                    // A move or resize that ends under 4 pixels in either direction reverts to the
                    // starting selection.
                    if (sel.Width < 4 || sel.Height < 4) sel = selStart; // çok küçük kalırsa geri al
                    LayoutBars(); InvSel();
                    // Recognition reruns only when the selection really changed.
                    if (sel != selStart) RunOcr();
                    break;
                case Drag.Draw:
                    Shape s = cur; cur = null;
                    // Two-point shapes are kept only if their ends are at least 4 px apart, so a
                    // click with a line tool (distance 0) adds nothing, while freehand strokes are
                    // always kept.
                    Point t0 = s.Pts[0], t1 = s.Pts[s.Pts.Count - 1];
                    double dist = Math.Sqrt(Math.Pow(t1.X - t0.X, 2) + Math.Pow(t1.Y - t0.Y, 2));
                    bool keep = Painter.Freehand(s.Kind) || dist >= 4;
                    if (keep) AddShape(s);
                    InvSel();
                    // A kept arrow with the arrow-text option opens a text box at its tail.
                    if (keep && s.Kind == Tool.Arrow && st.ArrowText) StartArrowText(t0, t1);
                    break;
            }
        }

        /// <summary>
        /// The wheel changes font size while typing or with the text tool, otherwise the current
        /// tool's width (the pen's when no tool is chosen).
        /// </summary>
        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            int dir = e.Delta > 0 ? 1 : -1;
            if (tool == Tool.Text || edit != null)
            {
                // Font size moves by 2 and stays between 10 and 96.
                st.FontPx = Math.Max(10, Math.Min(96, st.FontPx + dir * 2));
                if (edit != null)
                {
                    // The old font is disposed only after the box holds the new one.
                    Font old = edit.Font;
                    edit.Font = new Font(Painter.Family, st.FontPx * S, FontStyle.Bold, GraphicsUnit.Pixel);
                    old.Dispose();
                    PositionEdit();
                }
                SetFlash(T.S("Yazı boyutu: ") + st.FontPx);
            }
            else
            {
                Tool t = tool == Tool.None ? Tool.Pen : tool;
                float v = GetW(t);
                // Widths step by 2 from 10 up and by 1 below: 10 goes to 12 or 8, 9 goes to 10.
                SetW(t, v + dir * (v >= 10 ? 2 : 1));
                SetFlash(T.S("Kalınlık: ") + GetW(t));
            }
        }

        /// <summary>
        /// Shows a message in the size label and restarts its 1.4 s timer.
        /// </summary>
        private void SetFlash(string s)
        {
            flash = s;
            flashTimer.Stop(); flashTimer.Start();
            InvSel();
        }

        /// <summary>
        /// Places the text box at the arrow's tail, on the side away from the head. Steep arrows
        /// (|dy| more than twice |dx|) get text centered above or below the tail; e.g. an arrow
        /// pointing down puts the box above the tail, bottom-aligned to it.
        /// </summary>
        private void StartArrowText(Point tail, Point head)
        {
            int dx = head.X - tail.X, dy = head.Y - tail.Y;
            // 0=sol 1=orta 2=sağ; 0=üst 1=orta 2=alt
            int gap = Px(6);
            if (Math.Abs(dy) > Math.Abs(dx) * 2)
            {
                if (dy > 0) StartText(new Point(tail.X, tail.Y - gap), 1, 2);
                else StartText(new Point(tail.X, tail.Y + gap), 1, 0);
            }
            else if (dx >= 0) StartText(new Point(tail.X - gap, tail.Y), 2, 1);
            else StartText(new Point(tail.X + gap, tail.Y), 0, 1);
        }

        /// <summary>
        /// Commits any previous box, then creates a shape anchored at the given point with
        /// alignment codes and a bold text box sized by PositionEdit, which reruns on every text
        /// change.
        /// </summary>
        private void StartText(Point anchor, int hAlign, int vAlign)
        {
            CommitText();
            editShape = new Shape { Kind = Tool.Text, Color = color, HAlign = hAlign, VAlign = vAlign };
            editShape.Pts.Add(anchor);

            edit = new TextBox();
            edit.Multiline = true; edit.WordWrap = false; edit.AcceptsReturn = true;
            edit.BorderStyle = BorderStyle.FixedSingle;
            edit.Font = new Font(Painter.Family, st.FontPx * S, FontStyle.Bold, GraphicsUnit.Pixel);
            edit.ForeColor = color; edit.BackColor = Color.FromArgb(252, 252, 252);
            edit.TextChanged += (a, e) => PositionEdit();
            edit.KeyDown += EditKeyDown;
            Controls.Add(edit);
            PositionEdit();
            edit.BringToFront();
            edit.Focus();
            // The hint stays in the size label while the box is opened.
            SetFlash(T.S("Yazın • Enter: bitir • Esc/boş: yazısız"));
        }

        private void PositionEdit()
        {
            if (edit == null) return;
            // Measures the text plus one extra W so the box is already wide enough for the next
            // character, or a placeholder when empty.
            string t = edit.Text.Length == 0 ? T.S("Yazı…") : edit.Text + "W";
            Size s = TextRenderer.MeasureText(t, edit.Font);
            s.Width += Px(10); s.Height += Px(6);
            edit.Size = s;
            Point a = editShape.Pts[0];
            // Alignment moves the box by halves of its size: HAlign 2 puts the anchor on the right
            // edge, e.g. a 120 px box ends at the anchor with its left at anchor X - 120.
            edit.Location = new Point(a.X - editShape.HAlign * s.Width / 2,
                                      a.Y - editShape.VAlign * s.Height / 2);
        }

        /// <summary>
        /// Enter without Shift commits and Escape cancels, both deferred with BeginInvoke so the
        /// box is removed only after its own KeyDown handler returns.
        /// </summary>
        private void EditKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return && !e.Shift)
            {
                e.SuppressKeyPress = true;
                BeginInvoke(new Action(CommitText));
            }
            else if (e.KeyCode == Keys.Escape)
            {
                e.SuppressKeyPress = true;
                BeginInvoke(new Action(CancelText));
            }
        }

        /// <summary>
        /// Trailing whitespace is trimmed, and a blank entry adds no shape; the stored size is the
        /// font's pixel size, already multiplied by S.
        /// </summary>
        private void CommitText()
        {
            if (edit == null) return;
            string t = edit.Text.TrimEnd();
            if (t.Trim().Length > 0)
            {
                editShape.Text = t;
                editShape.FontPx = edit.Font.Size;
                AddShape(editShape);
            }
            RemoveEdit();
        }

        private void CancelText()
        {
            if (edit == null) return;
            RemoveEdit();
        }

        private void RemoveEdit()
        {
            // The fields are cleared before the box is removed, so any CommitText or CancelText
            // reached meanwhile sees no editor and returns.
            TextBox t = edit;
            edit = null; editShape = null;
            Controls.Remove(t); t.Dispose();
            FocusOverlay();
            InvSel();
        }

        /// <summary>
        /// Pointer position is taken in screen coordinates because the panel moves under the
        /// pointer and the press may land on the header, title or grip; capture keeps moves coming
        /// to that control.
        /// </summary>
        private void OcrDragDown(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left) return;
            ocrDragging = true;
            ocrDragStart = Cursor.Position;
            ocrPanelStart = ocrPanel.Location;
            ((Control)sender).Capture = true;
        }

        private void OcrDragMove(object sender, MouseEventArgs e)
        {
            if (!ocrDragging) return;
            Point p = Cursor.Position;
            int x = ocrPanelStart.X + (p.X - ocrDragStart.X);
            int y = ocrPanelStart.Y + (p.Y - ocrDragStart.Y);
            // Kendi formu içinde kalsın
            x = Math.Max(0, Math.Min(ClientSize.Width - ocrPanel.Width, x));
            y = Math.Max(0, Math.Min(ClientSize.Height - ocrPanel.Height, y));
            ocrPanel.Location = new Point(x, y);
            // Repaints immediately so the area the panel uncovers doesn't lag behind while
            // dragging.
            Update();
        }

        private void OcrDragUp(object sender, MouseEventArgs e)
        {
            if (!ocrDragging) return;
            ocrDragging = false;
            ((Control)sender).Capture = false;
            // Only a real move pins the panel, so a plain click or double-click doesn't; the
            // position is saved in screen coordinates.
            if (ocrPanel.Location != ocrPanelStart)
            {
                // Konum ekran koordinatında saklanır ve sonraki yerleşimlerde kullanılır
                st.OcrPinned = true;
                st.OcrX = ocrPanel.Left + Left; st.OcrY = ocrPanel.Top + Top;
                st.Save();
                SetFlash(T.S("Panel konumu kaydedildi"));
            }
        }

        /// <summary>
        /// A new shape makes any undone shapes unreachable by clearing redo.
        /// </summary>
        private void AddShape(Shape s) { shapes.Add(s); redo.Clear(); }

        /// <summary>
        /// An open text box is cancelled first, its text discarded, then the last shape moves to
        /// redo; the flash shows how many shapes remain.
        /// </summary>
        private void Undo()
        {
            if (edit != null) CancelText();
            if (shapes.Count > 0)
            {
                redo.Add(shapes[shapes.Count - 1]);
                shapes.RemoveAt(shapes.Count - 1);
                SetFlash(T.S("Geri alındı") + " (" + shapes.Count + ")");
            }
            else SetFlash(T.S("Geri alınacak bir şey yok"));
            InvSel();
        }

        /// <summary>
        /// Pending text is committed first, then the most recently undone shape is restored.
        /// </summary>
        private void Redo()
        {
            CommitText();
            if (redo.Count > 0)
            {
                shapes.Add(redo[redo.Count - 1]);
                redo.RemoveAt(redo.Count - 1);
                SetFlash(T.S("İleri alındı"));
            }
            InvSel();
        }

        /// <summary>
        /// Clears the user-focus flag and active control so keystrokes go to the overlay again.
        /// </summary>
        private void FocusOverlay()
        {
            ocrUserFocus = false;
            ActiveControl = null;
            Focus();
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // Sonuç kutusu kendiliğinden odak aldıysa klavye kısayolları yine çalışsın
            if (ocrBox.Focused && !ocrUserFocus) FocusOverlay();

            // Kullanıcı yazı kutusunda veya sonuç kutusundaysa tuşlar kısayol olarak işlenmez
            bool inEditor = (edit != null && edit.Focused) || (ocrBox.Focused && ocrUserFocus);
            // While typing, keys go to the control, except Escape, which leaves the
            // recognized-text box, and Ctrl+Z in an empty text box, which closes it and undoes the
            // last shape.
            if (inEditor)
            {
                if (keyData == Keys.Escape && ocrBox.Focused) { FocusOverlay(); return true; }
                if (keyData == (Keys.Z | Keys.Control) && edit != null && edit.Focused && edit.Text.Length == 0)
                { Undo(); return true; }
                return base.ProcessCmdKey(ref msg, keyData);
            }

            // Ctrl+A selects the whole monitor under the pointer, not the whole virtual screen.
            switch (keyData)
            {
                case Keys.Escape: Close(); return true;
                case Keys.Control | Keys.C: DoCopy(); return true;
                case Keys.Control | Keys.S: DoSave(); return true;
                case Keys.Control | Keys.P: DoPrint(); return true;
                case Keys.Control | Keys.G: DoSearch(); return true;
                case Keys.Control | Keys.Z: Undo(); return true;
                case Keys.Control | Keys.Y:
                case Keys.Control | Keys.Shift | Keys.Z: Redo(); return true;
                case Keys.Control | Keys.A:
                    sel = MonitorClient(new Rectangle(mouse, new Size(1, 1)));
                    hasSel = true;
                    if (tool == Tool.None && st.ArrowText) SetTool(Tool.Arrow);
                    LayoutBars(); InvSel(); Invalidate(); RunOcr(); return true;
            }

            // Single-letter tool keys work only with a selection; V returns to move mode and O
            // toggles the text panel.
            if (hasSel)
            {
                switch (keyData)
                {
                    case Keys.P: SetTool(Tool.Pen); return true;
                    case Keys.L: SetTool(Tool.Line); return true;
                    case Keys.A: SetTool(Tool.Arrow); return true;
                    case Keys.R: SetTool(Tool.Rect); return true;
                    case Keys.M: SetTool(Tool.Marker); return true;
                    case Keys.E: SetTool(Tool.Eraser); return true;
                    case Keys.T: SetTool(Tool.Text); return true;
                    case Keys.V: SetTool(Tool.None); return true;
                    case Keys.C: ShowColorMenu(); return true;
                    case Keys.O: ToggleOcr(); return true;
                }
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        /// <summary>
        /// Commits pending text, copies the selected pixels into a 24-bit bitmap and redraws every
        /// shape on top.
        /// </summary>
        private Bitmap RenderFinal()
        {
            CommitText();
            Rectangle r = sel;
            Bitmap crop = new Bitmap(r.Width, r.Height, PixelFormat.Format24bppRgb);
            using (Graphics g = Graphics.FromImage(crop))
            {
                g.DrawImage(shot, new Rectangle(0, 0, r.Width, r.Height), r, GraphicsUnit.Pixel);
                // Shapes are stored in form coordinates, so shifting by the selection's origin
                // lands them in the crop, whose bounds clip anything outside.
                g.TranslateTransform(-r.X, -r.Y);
                foreach (Shape sh in shapes) Painter.Draw(g, sh);
            }
            // Filigran yalnız kullanıcı isterse eklenir
            if (st.Watermark) Util.DrawWatermark(crop);
            return crop;
        }

        private void DoCopy()
        {
            if (!hasSel) return;
            // The crop is rendered, copied and disposed inside the using; a failure shows the
            // message and leaves the overlay open.
            using (Bitmap crop = RenderFinal())
                try { Clipboard.SetImage(new Bitmap(crop)); } // Mono keeps the image itself until it is pasted
                catch (Exception ex)
                { MessageBox.Show(this, T.S("Kopyalanamadı: ") + ex.Message, "GarroNia"); return; }
            // The selection's screen rectangle is taken before Close so the toast can play where
            // the selection was.
            Rectangle r = RectangleToScreen(sel);
            Close();
            CaptureToast.Play(r);
        }

        /// <summary>
        /// Renders the crop, offers a save dialog starting in the saved folder with a new file
        /// name, writes the format Util.FormatFor picks for the chosen name, and remembers that
        /// folder; cancelling or an error keeps the overlay open.
        /// </summary>
        private void DoSave()
        {
            if (!hasSel) return;
            using (Bitmap crop = RenderFinal())
            using (SaveFileDialog sf = new SaveFileDialog())
            {
                // Failure to create the folder is ignored; the dialog still opens.
                try { Directory.CreateDirectory(st.SaveFolder); } catch { }
                sf.InitialDirectory = st.SaveFolder;
                sf.FileName = Util.NewFileName(".png");
                sf.Filter = T.S("PNG resmi (*.png)|*.png|JPEG resmi (*.jpg)|*.jpg|BMP resmi (*.bmp)|*.bmp");
                sf.Title = T.S("GarroNia — Kaydet");
                if (sf.ShowDialog(this) != DialogResult.OK) return;
                try
                {
                    crop.Save(sf.FileName, Util.FormatFor(sf.FileName));
                    st.SaveFolder = Path.GetDirectoryName(sf.FileName);
                    if (Notify != null) Notify(T.S("Kaydedildi"), sf.FileName);
                }
                catch (Exception ex)
                { MessageBox.Show(this, T.S("Kaydedilemedi: ") + ex.Message, "GarroNia"); return; }
            }
            Close();
        }

        /// <summary>
        /// The crop is not in a using block because the PrintPage handler reads it until Print
        /// returns; the finally disposes it on every path, including a cancelled dialog, which also
        /// skips Close.
        /// </summary>
        private void DoPrint()
        {
            if (!hasSel) return;
            Bitmap crop = RenderFinal();
            try
            {
                using (PrintDocument pd = new PrintDocument())
                using (PrintDialog dlg = new PrintDialog())
                {
                    pd.DocumentName = "GarroNia";
                    pd.PrintPage += (s, e) =>
                    {
                        // Sayfanın kenar boşlukları içine sığdır, büyütme
                        Rectangle area = e.MarginBounds;
                        // Scale never exceeds 1: a 2000×1000 crop in 650×900 margins gives f =
                        // 0.325 and prints 650×325 at the top-left margin corner.
                        float f = Math.Min(1f, Math.Min((float)area.Width / crop.Width,
                                                        (float)area.Height / crop.Height));
                        int wpx = (int)(crop.Width * f), hpx = (int)(crop.Height * f);
                        e.Graphics.DrawImage(crop, area.X, area.Y, wpx, hpx);
                    };
                    dlg.Document = pd; dlg.UseEXDialog = true;
                    if (dlg.ShowDialog(this) != DialogResult.OK) return;
                    pd.Print();
                }
            }
            catch (Exception ex)
            { MessageBox.Show(this, T.S("Yazdırılamadı: ") + ex.Message, "GarroNia"); return; }
            finally { crop.Dispose(); }
            Close();
        }

        /// <summary>
        /// Puts the crop on the clipboard, opens the image search page, sends a notification
        /// telling the user to paste, then closes.
        /// </summary>
        private void DoSearch()
        {
            if (!hasSel) return;
            using (Bitmap crop = RenderFinal())
                try { Clipboard.SetImage(new Bitmap(crop)); } // Mono keeps the image itself until it is pasted
                catch (Exception ex)
                { MessageBox.Show(this, T.S("Kopyalanamadı: ") + ex.Message, "GarroNia"); return; }
            // The URL is opened through the shell, so the default browser handles it.
            // Mono on Linux no longer passes a URL on to xdg-open by itself, so it is asked directly.
            try { Process.Start("https://images.google.com/"); }
            catch { try { Process.Start("xdg-open", "https://images.google.com/"); } catch { } }
            // The paste instruction is sent through Notify only when a callback is set.
            if (Notify != null) Notify(T.S("Google'da ara"),
                T.S("Görsel panoya kopyalandı. Açılan sayfada kamera simgesine tıklayıp Ctrl+V ile yapıştırın."));
            Close();
        }

        private void RunOcr()
        {
            // Runs only with a selection, and only when automatic recognition is on or the panel
            // is open.
            if (!hasSel || (!st.AutoOcr && !ocrVisible)) return;
            // The incremented number identifies this run; later runs or selection changes bump
            // ocrSeq so this result is dropped.
            int seq = ++ocrSeq;
            ocrForSel = sel;
            ocrHasText = false;
            if (!ocrVisible) StartPulse();
            // The crop is made on the UI thread, so the worker never touches the shared
            // screenshot; the worker owns the crop and disposes it.
            Bitmap crop = OcrCrop(sel);
            ocrTitle.Text = T.S("Metin okunuyor…"); ocrBox.Text = string.Empty;
            string lang = st.OcrLang;

            // Recognition runs on a thread-pool thread and posts its result back to the UI thread.
            ThreadPool.QueueUserWorkItem(o =>
            {
                string err;
                string txt = Ocr.Run(crop, lang, out err);
                crop.Dispose();
                try
                {
                    // BeginInvoke on a disposed form throws, so that case is skipped, and the
                    // surrounding catch covers a close that races with this check.
                    if (IsDisposed) return;
                    BeginInvoke(new Action(() =>
                    {
                        // Checked again on the UI thread, since a newer run or a close can happen
                        // while the message waits.
                        if (seq != ocrSeq || IsDisposed) return;
                        if (err != null) { ocrTitle.Text = T.S("Metin okunamadı"); ocrBox.Text = err;
                            ocrHasText = false; StopPulse(false); }
                        else if (txt.Trim().Length == 0) { ocrTitle.Text = T.S("Metin bulunamadı");
                            ocrBox.Text = string.Empty; ocrHasText = false; StopPulse(false); }
                        else
                        {
                            // The title shows the line count, counting segments split on '\n'.
                            int n = txt.Split('\n').Length;
                            ocrTitle.Text = T.S("Algılanan metin") + " (" + n + ")";
                            ocrBox.Text = txt;
                            ocrHasText = true;
                            // The dot is set here only if the blink already ended; otherwise the
                            // last pulse tick sets it from ocrHasText.
                            if (!ocrVisible && pulseTimer != null && !pulseTimer.Enabled)
                            { ocrBtn.Dot = true; ocrBtn.Invalidate(); }
                        }
                    }));
                }
                catch { }
            });
        }

        /// <summary>
        /// Builds the image handed to recognition: the selection scaled up when small, centered on
        /// padding filled with the selection's top-left pixel color.
        /// </summary>
        private Bitmap OcrCrop(Rectangle r)
        {
            // Küçük alanlar okuyucu için iki kat büyütülür; kenarlara zemin renginde boşluk eklenir
            float sc = (r.Height < 900 && Math.Max(r.Width, r.Height) * 2 <= 4096) ? 2f : 1f;
            // Doubling applies when the height is under 900 and the doubled longest side fits in
            // 4096: 600×300 becomes 1200×600, while 2500×400 stays 1:1 because 5000 exceeds 4096.
            int sw = Math.Max(1, (int)(r.Width * sc)), sh = Math.Max(1, (int)(r.Height * sc));
            int pad = Px(10);
            // Px(10) of padding is added on each side and the canvas is at least 80×80.
            int cw = Math.Max(sw + pad * 2, 80), ch = Math.Max(sh + pad * 2, 80);
            Bitmap crop = new Bitmap(cw, ch, PixelFormat.Format24bppRgb);
            using (Graphics g = Graphics.FromImage(crop))
            {
                // The backdrop color is sampled from the selection's top-left pixel, so the
                // padding blends with the captured area.
                using (SolidBrush fill = new SolidBrush(shot.GetPixel(r.X, r.Y)))
                    g.FillRectangle(fill, 0, 0, cw, ch);
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                g.PixelOffsetMode = PixelOffsetMode.HighQuality;
                // High-quality bicubic scaling draws the selection centered in the padded canvas.
                g.DrawImage(shot, new Rectangle((cw - sw) / 2, (ch - sh) / 2, sw, sh), r, GraphicsUnit.Pixel);
            }
            return crop;
        }
    }
}

/*
 * Exercises the area picker end to end. It drives the picker's own Drag, Down, Up, Move, Key and
 * Wheel methods and reads private fields such as tool, shapes and edit by name. It then checks
 * rendered pixels, settings, the clipboard, saved files and the printer queue. Coordinates are
 * screen points, and At maps them into the rendered crop. Several checks rest on Settings
 * defaults: the red drawing colour, widths of 4 and FontPx 22.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace GarroNia
{
    // The area picker, driven through its own input handlers over a drawn screen.
    public class PickerTests
    {
        /// <summary>
        /// Equals the default ColorArgb in Settings, so fresh drawings are expected in this colour.
        /// </summary>
        static readonly Color Red = Color.FromArgb(235, 40, 40);

        /// <summary>
        /// A tolerance of 40 per channel absorbs antialiasing at stroke centres.
        /// </summary>
        static bool Near(Color a, Color b, int tol = 40)
        {
            return Math.Abs(a.R - b.R) <= tol && Math.Abs(a.G - b.G) <= tol && Math.Abs(a.B - b.B) <= tol;
        }

        static Color At(Picker p, int x, int y)
        {
            // With the selection at (100,100), screen point (200,150) reads crop pixel (100,50).
            // The rendered bitmap is disposed right after the read.
            using (Bitmap b = p.Render()) return b.GetPixel(x - p.Sel.X, y - p.Sel.Y);
        }

        [Fact]
        public void SelectMoveResizeWholeMonitorAndDrop()
        {
            using (Picker p = new Picker(Ui.Screen(), Ui.NewSettings()))
            {
                // A fresh drag from (100,100) to (300,250) selects a 200-by-150 box, and the size
                // label reads width × height.
                p.Drag(100, 100, 300, 250);
                Assert.Equal(new Rectangle(100, 100, 200, 150), p.Sel);
                Assert.Equal("200 × 150", Ui.Call(p, "LabelText", p.Sel));
                // Dragging from inside moves the selection by the pointer's delta: (20,10) moves
                // it to (120,110).
                p.Drag(150, 150, 170, 160);
                Assert.Equal(new Rectangle(120, 110, 200, 150), p.Sel);
                // (320,260) is the bottom-right corner, 120 + 200 and 110 + 150, so this drag
                // resizes to 400 − 120 = 280 by 300 − 110 = 190.
                p.Drag(320, 260, 400, 300);
                Assert.Equal(new Rectangle(120, 110, 280, 190), p.Sel);
                // A 2-by-50 drag outside the selection is expected to leave no selection rather
                // than a sliver.
                p.Drag(600, 600, 602, 650);
                Assert.Equal(Rectangle.Empty, p.Sel);
                p.Move(700, 400);
                // Ctrl+A is expected to select a full screen, with a toolbar shown as for any
                // selection.
                p.Key(Keys.Control | Keys.A);
                Assert.Equal(SystemInformation.VirtualScreen.Size, p.Sel.Size);
                Assert.True(Ui.Get<FlowLayoutPanel>(p, "toolBar").Visible);
                // Shrinking the whole-monitor selection repaints what it leaves.
                p.Invalidations.Clear();
                // Dragging the bottom-right corner to (1000,600) shrinks the selection around
                // (0,0). The point (500,760) now lies outside it and must be covered by some
                // invalidated rectangle.
                p.Drag(p.Sel.Right, p.Sel.Bottom, 1000, 600);
                Assert.Equal(new Rectangle(0, 0, 1000, 600), p.Sel);
                Assert.Contains(p.Invalidations, r => r.Contains(500, 760));
                // The first right-click clears the selection and keeps the picker open. A second
                // one with nothing selected disposes it.
                p.Down(10, 10, MouseButtons.Right);
                Assert.Equal(Rectangle.Empty, p.Sel);
                Assert.False(p.IsDisposed);
                p.Down(10, 10, MouseButtons.Right);
                Assert.True(p.IsDisposed);
            }
        }

        [Fact]
        public void ToolsDrawIntoTheCrop()
        {
            Settings st = Ui.NewSettings();
            // ArrowText is on, so the arrow drawn below opens a caption box.
            st.ArrowText = true; st.ShapeKind = 1;
            using (Picker p = new Picker(Ui.Screen(), st))
            {
                p.Drag(100, 100, 600, 500);
                // Once a selection exists, the arrow is the active tool.
                Assert.Equal(Tool.Arrow, Ui.Get<Tool>(p, "tool"));
                p.Drag(300, 300, 400, 300);
                TextBox caption = Ui.Get<TextBox>(p, "edit");
                caption.Text = "Not";
                // Return commits the caption. Pumping messages lets the commit finish, after which
                // the edit field is null.
                Ui.Call(caption, "OnKeyDown", new KeyEventArgs(Keys.Return));
                Ui.Pump(50);
                Assert.Null(Ui.Get<TextBox>(p, "edit"));
                // Switching to the pen keeps the committed arrow as the last shape, with its
                // caption attached.
                p.Key(Keys.P);
                Assert.Equal("Not", Ui.Get<System.Collections.Generic.List<Shape>>(p, "shapes").Last().Text);
                // (350,300) is the midpoint of the arrow drawn from 300 to 400 along y 300.
                Assert.True(Near(At(p, 350, 300), Red));

                p.Drag(150, 150, 250, 150);
                Assert.True(Near(At(p, 200, 150), Red));
                p.Key(Keys.L); p.Drag(150, 200, 250, 200);
                Assert.True(Near(At(p, 200, 200), Red));
                // A 20-by-5 drag from (450,150) is expected to end at (470,170), a 20-by-20 box,
                // with ShapeKind 1.
                p.Key(Keys.R); p.Drag(450, 150, 470, 155);
                Shape sq = Ui.Get<System.Collections.Generic.List<Shape>>(p, "shapes").Last();
                Assert.Equal(new Point(470, 170), sq.Pts[1]);
                p.Key(Keys.M); p.Drag(150, 400, 250, 400);
                Color hl = At(p, 200, 400);
                // A marker pixel is expected to be clearly red but lighter in green than the pen's
                // 40.
                Assert.True(hl.R > 235 && hl.G < 200 && hl.G > 60);
                p.Key(Keys.E); p.Drag(140, 150, 260, 150);
                // Erasing from 140 to 260 covers the whole pen stroke at y 150, leaving pure
                // white.
                Assert.Equal(Color.White.ToArgb(), At(p, 200, 150).ToArgb());
                // One wheel notch with the text tool raises FontPx from 22 to 24, and the text
                // placed afterwards keeps 24.
                p.Key(Keys.T); p.Wheel(120);
                Assert.Equal(24f, st.FontPx);
                // A click in place, down and up at one point, opens the text box.
                p.Down(150, 450); p.Up(150, 450);
                TextBox box = Ui.Get<TextBox>(p, "edit");
                box.Text = "Yazı";
                Ui.Call(box, "OnKeyDown", new KeyEventArgs(Keys.Return));
                Ui.Pump(50);
                Shape t = Ui.Get<System.Collections.Generic.List<Shape>>(p, "shapes").Last();
                Assert.Equal("Yazı", t.Text);
                Assert.Equal(24f, t.FontPx);
            }
        }

        [Fact]
        public void WidthAndSizeMenusAndTheWheelKeepWidthsInRange()
        {
            Settings st = Ui.NewSettings();
            using (Picker p = new Picker(Ui.Screen(), st))
            {
                p.Drag(100, 100, 600, 500);
                IconBtn pen = Ui.Get<System.Collections.Generic.Dictionary<Tool, IconBtn>>(p, "toolButtons")[Tool.Pen];
                // A right button press on the pen button is expected to open its options menu.
                pen.GetType().GetMethod("OnMouseDown", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                    .Invoke(pen, new object[] { new MouseEventArgs(MouseButtons.Right, 1, 5, 5, 0) });
                ToolStripDropDown m = Ui.Menu();
                // "Thick" sets the pen width to 7 and also makes the pen the active tool.
                Ui.Item(m.Items, "Thick").PerformClick();
                Assert.Equal(7f, st.WPen);
                Assert.Equal(Tool.Pen, Ui.Get<Tool>(p, "tool"));
                m.Close();
                // Forty notches up from 7 stop at 60, and forty down stop at 1. The width stays
                // within 1..60 whatever the step size.
                for (int i = 0; i < 40; i++) p.Wheel(120);
                Assert.Equal(60f, st.WPen);
                // While drawing, the size label also shows the current width.
                Assert.Contains("60", (string)Ui.Call(p, "LabelText", p.Sel));
                for (int i = 0; i < 40; i++) p.Wheel(-120);
                Assert.Equal(1f, st.WPen);

                // Options for the text and rectangle tools give the size and shape menus.
                Ui.Call(p, "ShowOptions", Tool.Text, pen);
                m = Ui.Menu();
                Ui.Item(m.Items, "Huge").PerformClick();
                Assert.Equal(56f, st.FontPx);
                m.Close();
                Ui.Call(p, "ShowOptions", Tool.Rect, pen);
                m = Ui.Menu();
                Ui.Item(m.Items, "Decision").PerformClick();
                // The "Decision" entry is stored as shape kind 8.
                Assert.Equal(8, st.ShapeKind);
                m.Close();
            }
        }

        [Fact]
        public void ColourMenuSetsTheDrawingColour()
        {
            Settings st = Ui.NewSettings();
            using (Picker p = new Picker(Ui.Screen(), st))
            {
                p.Drag(100, 100, 600, 500);
                p.Key(Keys.C);
                ToolStripDropDown m = Ui.Menu();
                // C opens a colour menu with ten entries.
                Assert.Equal(10, m.Items.Count);
                Ui.Item(m.Items, "Blue").PerformClick();
                m.Close();
                // The choice is stored as packed ARGB, so it is compared through ToArgb.
                Assert.Equal(Color.FromArgb(0, 132, 255).ToArgb(), st.ColorArgb);
                p.Key(Keys.P); p.Drag(150, 150, 250, 150);
                // The next pen stroke uses the new colour.
                Assert.True(Near(At(p, 200, 150), Color.FromArgb(0, 132, 255)));
            }
        }

        [Fact]
        public void UndoAndRedo()
        {
            using (Picker p = new Picker(Ui.Screen(), Ui.NewSettings()))
            {
                p.Drag(100, 100, 600, 500);
                p.Key(Keys.L); p.Drag(150, 200, 250, 200);
                p.Key(Keys.Control | Keys.Z);
                // Undoing the only line leaves white at its middle, and Ctrl+Y brings it back.
                Assert.Equal(Color.White.ToArgb(), At(p, 200, 200).ToArgb());
                p.Key(Keys.Control | Keys.Y);
                Assert.True(Near(At(p, 200, 200), Red));
                p.Key(Keys.Control | Keys.Z);
                // Ctrl+Shift+Z redoes as well as Ctrl+Y.
                p.Key(Keys.Control | Keys.Shift | Keys.Z);
                Assert.True(Near(At(p, 200, 200), Red));
                p.Key(Keys.Control | Keys.Z);
                // A new stroke after an undo drops the redo history. Redo then does nothing,
                // leaving only the new line.
                p.Drag(150, 300, 250, 300);
                p.Key(Keys.Control | Keys.Y);
                Assert.Single(Ui.Get<System.Collections.Generic.List<Shape>>(p, "shapes"));
                // A one-pixel drag adds no shape.
                p.Drag(150, 350, 151, 351);
                Assert.Single(Ui.Get<System.Collections.Generic.List<Shape>>(p, "shapes"));
            }
        }
    
        [Fact]
        public void OcrReadsTheSelectionAndThePanelCopiesAndPins()
        {
            Settings st = Ui.NewSettings();
            st.AutoOcr = true;
            using (Picker p = new Picker(Ui.Screen("HELLO WORLD"), st))
            {
                p.Drag(80, 80, 600, 200);
                TextBox box = Ui.Get<TextBox>(p, "ocrBox");
                IconBtn btn = Ui.Get<IconBtn>(p, "ocrBtn");
                // The OCR button pulses while reading starts.
                Assert.True(btn.Pulse);
                // Waits up to 20 s for the text. The box contents become the failure message.
                Assert.True(Ui.WaitFor(() => box.Text.Contains("HELLO WORLD"), 20000), box.Text);
                // A dot marks an unseen result, and opening the panel with O clears it.
                Assert.True(Ui.WaitFor(() => btn.Dot));
                p.Key(Keys.O);
                Panel panel = Ui.Get<Panel>(p, "ocrPanel");
                Assert.True(panel.Visible);
                Assert.False(btn.Dot);
                Ui.Call(Ui.Get<Button>(p, "ocrCopyBtn"), "OnClick", EventArgs.Empty);
                Assert.Contains("HELLO WORLD", Clipboard.GetText());

                Label title = Ui.Get<Label>(p, "ocrTitle");
                Point start = panel.Location;
                // The cursor starts on the title and then moves by (30,200). The pinned spot is
                // expected to be the panel's start plus that offset, in screen coordinates.
                Cursor.Position = p.PointToScreen(new Point(start.X + 40, start.Y + 10));
                Ui.Call(p, "OcrDragDown", title, new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0));
                Cursor.Position = new Point(Cursor.Position.X + 30, Cursor.Position.Y + 200);
                Ui.Call(p, "OcrDragMove", title, new MouseEventArgs(MouseButtons.Left, 0, 0, 0, 0));
                Ui.Call(p, "OcrDragUp", title, new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0));
                Assert.True(st.OcrPinned);
                Assert.Equal(p.PointToScreen(new Point(start.X + 30, start.Y + 200)), new Point(st.OcrX, st.OcrY));
                // Load reads the file, so this shows the pin was also saved.
                Assert.True(Settings.Load().OcrPinned);
                // Double-clicking the title unpins the panel.
                Ui.Call(title, "OnDoubleClick", EventArgs.Empty);
                Assert.False(st.OcrPinned);
                p.Key(Keys.O);
                Assert.False(panel.Visible);
            }
        }

        [Fact]
        public void SearchPutsTheImageOnTheClipboardAndOpensTheBrowser()
        {
            // log is the file the test later waits for and expects to contain the image-search
            // address.
            string log = Ui.Recorder("xdg-open");
            string notice = null;
            using (Picker p = new Picker(Ui.Screen(), Ui.NewSettings()))
            {
                // Notify receives the notice title, checked after the picker closes.
                p.Notify = (title, text) => notice = title;
                p.Drag(100, 100, 300, 200);
                // Ctrl+G is expected to copy the image, open the browser and close the picker.
                p.Key(Keys.Control | Keys.G);
                Assert.True(p.IsDisposed);
            }
            Assert.Equal("Search on Google", notice);
            Assert.True(Clipboard.ContainsImage());
            Assert.True(Ui.WaitFor(() => File.Exists(log)));
            Assert.Contains("https://images.google.com/", File.ReadAllText(log));
        }

        static int PrintedJobs()
        {
            // Lists completed jobs on the PDF queue, one per line. Empty lines are dropped, so the
            // count is the number of jobs.
            var psi = new System.Diagnostics.ProcessStartInfo("lpstat", "-W completed -o PDF") { UseShellExecute = false, RedirectStandardOutput = true };
            using (var pr = System.Diagnostics.Process.Start(psi))
                return pr.StandardOutput.ReadToEnd().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).Length;
        }

        [Fact]
        public void PrintSendsThePageToThePrinter()
        {
            int before = PrintedJobs();
            using (Picker p = new Picker(Ui.Screen("HELLO"), Ui.NewSettings()))
            {
                p.Drag(80, 80, 400, 200);
                // When the dialog is cancelled, the picker stays open. When it is accepted, the
                // picker closes.
                Ui.Answer(d => d.DialogResult = DialogResult.Cancel);
                p.Key(Keys.Control | Keys.P);
                Assert.False(p.IsDisposed);
                Ui.Answer(d => d.AcceptButton.PerformClick());
                p.Key(Keys.Control | Keys.P);
                Assert.True(p.IsDisposed);
            }
            // Waits up to 20 s for one more completed job than before.
            Assert.True(Ui.WaitFor(() => PrintedJobs() > before, 20000));
        }

        [Fact]
        public void CopyPutsTheImageOnTheClipboardClosesAndPlaysTheToast()
        {
            // Mono hands no image back from the clipboard: what the image holds is checked by
            // ToolsDrawIntoTheCrop on the same RenderFinal.
            using (Picker p = new Picker(Ui.Screen(), Ui.NewSettings()))
            {
                p.Drag(100, 100, 300, 200);
                p.Key(Keys.Control | Keys.C);
                Assert.True(p.IsDisposed);
            }
            Assert.True(Clipboard.ContainsImage());
            CaptureToast toast = Ui.Open<CaptureToast>().Single();
            // The toast covers exactly the 200-by-100 selection. It closes after 25 ticks of 40
            // ms, about 1 s, so 3000 ms leaves a margin.
            Assert.Equal(new Rectangle(100, 100, 200, 100), toast.Bounds);
            Assert.True(Ui.WaitFor(() => toast.IsDisposed, 3000));
        }

        [Fact]
        public void SaveWritesTheChosenFormat()
        {
            Settings st = Ui.NewSettings();
            string folder = st.SaveFolder, saved = null;
            // The upper-case ".BMP" checks that the format is chosen regardless of letter case.
            foreach (string name in new[] { "a.jpg", "b.BMP", "c.png" })
                using (Picker p = new Picker(Ui.Screen(), st))
                {
                    p.Notify = (title, text) => saved = title + "|" + text;
                    p.Drag(100, 100, 300, 200);
                    Ui.Answer(d =>
                    {
                        // The name box is found by the GarroNia_ prefix of the suggested name, and
                        // its text is replaced with a full path.
                        d.Controls.OfType<ComboBox>().Single(c => c.Text.StartsWith("GarroNia_")).Text = Path.Combine(folder, name);
                        d.AcceptButton.PerformClick();
                    });
                    p.Key(Keys.Control | Keys.S);
                    Assert.True(p.IsDisposed);
                    // The notice reports "Saved" and the chosen path.
                    Assert.Equal("Saved|" + Path.Combine(folder, name), saved);
                }
            byte[] jpg = File.ReadAllBytes(Path.Combine(folder, "a.jpg")), bmp = File.ReadAllBytes(Path.Combine(folder, "b.BMP")), png = File.ReadAllBytes(Path.Combine(folder, "c.png"));
            // JPEG files start FF D8, BMP files start "BM", and PNG carries "PNG" in bytes 1 to 3.
            Assert.True(jpg[0] == 0xFF && jpg[1] == 0xD8);
            Assert.True(bmp[0] == 'B' && bmp[1] == 'M');
            Assert.True(png[1] == 'P' && png[2] == 'N' && png[3] == 'G');
            // The saved image has the selection's size.
            using (Bitmap b = new Bitmap(Path.Combine(folder, "c.png"))) Assert.Equal(new Size(200, 100), b.Size);
        }

        [Fact]
        public void LanguageButtonRebuildsTheBars()
        {
            Settings st = Ui.NewSettings();
            // The finally block restores "en", so later tests that match English item names such
            // as "Thick" and "Blue" still find them.
            try
            {
                using (Picker p = new Picker(Ui.Screen(), st))
                {
                    p.Drag(100, 100, 300, 200);
                    IconBtn globe = Ui.Get<FlowLayoutPanel>(p, "actionBar").Controls.OfType<IconBtn>().Single(b => b.IconId == "globe");
                    Ui.Call(globe, "OnClick", EventArgs.Empty);
                    Ui.Item(Ui.Menu().Items, "Deutsch").PerformClick();
                    Assert.Equal("de", T.Lang);
                    // The choice is also persisted to the settings file.
                    Assert.Equal("de", Settings.Load().UiLang);
                    IconBtn first = (IconBtn)Ui.Get<FlowLayoutPanel>(p, "toolBar").Controls[0];
                    // The first tool button is expected to carry the pen's German label.
                    Assert.Equal("Stift", first.Label);
                    // The old globe button is no longer live, which shows the bars were rebuilt
                    // with new buttons.
                    Assert.False(globe.IsHandleCreated && !globe.IsDisposed);
                }
            }
            finally { T.Set("en"); }
        }

        [Fact]
        public void CloseByButtonOrEscape()
        {
            using (Picker p = new Picker(Ui.Screen(), Ui.NewSettings()))
            {
                p.Drag(100, 100, 300, 200);
                IconBtn close = Ui.Get<FlowLayoutPanel>(p, "actionBar").Controls.OfType<IconBtn>().Single(b => b.IconId == "close");
                // The close button on the action bar disposes the picker.
                Ui.Call(close, "OnClick", EventArgs.Empty);
                Assert.True(p.IsDisposed);
            }
            using (Picker p = new Picker(Ui.Screen(), Ui.NewSettings()))
            {
                // Escape closes the picker even with nothing selected.
                p.Key(Keys.Escape);
                Assert.True(p.IsDisposed);
            }
        }
    }
}

/*
 * Helpers that every test class uses to drive the WinForms code in one process. They pump and wait
 * on the message loop, read private fields and call non-public methods by reflection, and find
 * open forms, menu items and modal dialogs. They also run xdotool and put recording scripts on
 * PATH. The assembly attribute turns off xUnit's parallel runs, because all tests share
 * Application.OpenForms, T's language, the settings file, PATH and the global PrtScn key. Picker
 * opens OverlayForm's protected input handlers, so tests can send mouse and key input without a
 * real pointer.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GarroNia
{
    // Test helpers: pumping the message loop, private state by reflection, the open menu, xdotool.
    internal static class Ui
    {
        /// <summary>
        /// Reaches fields and methods of any visibility, both instance and static.
        /// </summary>
        const BindingFlags All = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

        public static void Pump(int ms)
        {
            Stopwatch sw = Stopwatch.StartNew();
            // The loop runs at least once, so even ms of 0 processes pending messages once.
            do { Application.DoEvents(); Thread.Sleep(10); } while (sw.ElapsedMilliseconds < ms);
        }

        public static bool WaitFor(Func<bool> done, int ms = 8000)
        {
            Stopwatch sw = Stopwatch.StartNew();
            // The condition is checked before each pump, so UI-driven state can change between
            // checks. On timeout it returns false instead of throwing, leaving the assertion to
            // the caller.
            while (!done()) { if (sw.ElapsedMilliseconds > ms) return false; Application.DoEvents(); Thread.Sleep(15); }
            return true;
        }

        public static T Get<T>(object o, string name)
        {
            // Passing a Type reads a static field. The walk up the base types is needed because
            // GetField does not return a base class's private fields.
            Type t = o as Type ?? o.GetType();
            for (; t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(name, All);
                if (f != null) return (T)f.GetValue(o is Type ? null : o);
            }
            throw new MissingFieldException(name);
        }

        public static object Call(object o, string name, params object[] args)
        {
            for (Type t = o.GetType(); t != null; t = t.BaseType)
            {
                // Picks the first method with that name and argument count, searching from the
                // most derived type up.
                MethodInfo m = t.GetMethods(All).FirstOrDefault(x => x.Name == name && x.GetParameters().Length == args.Length);
                if (m != null) return m.Invoke(o, args);
            }
            throw new MissingMethodException(name);
        }

        public static T[] Open<T>() where T : Form
        {
            // Disposed forms are filtered out of OpenForms.
            return Application.OpenForms.OfType<T>().Where(f => !f.IsDisposed).ToArray();
        }

        /// <summary>The context menu that the code under test has just shown (Mono keeps the visible ones).</summary>
        public static ToolStripDropDown Menu()
        {
            ToolStripDropDown found = null;
            WaitFor(() =>
            {
                // Reads ToolStripManager's private static toolstrips list, whose entries may be
                // WeakReferences. It keeps the last visible drop-down that no menu item owns,
                // which excludes submenus.
                foreach (object w in (IList)Get<object>(typeof(ToolStripManager), "toolstrips"))
                {
                    ToolStripDropDown d = (w is WeakReference ? ((WeakReference)w).Target : w) as ToolStripDropDown;
                    if (d != null && d.Visible && !d.IsDisposed && !(d.OwnerItem is ToolStripMenuItem)) found = d;
                }
                return found != null;
            }, 3000);
            Assert.NotNull(found);
            return found;
        }

        public static ToolStripMenuItem Item(ToolStripItemCollection items, string text)
        {
            // Ordinal prefix match, so longer labels such as "Sprache (Language)" still match.
            // First throws if no item matches.
            return items.OfType<ToolStripMenuItem>().First(i => i.Text.StartsWith(text, StringComparison.Ordinal));
        }

        /// <summary>Runs act on the first modal dialog that opens (a message box, print or save dialog).</summary>
        public static void Answer(Action<Form> act)
        {
            // A WinForms Timer ticks on the UI thread, even inside a dialog's modal loop. That is
            // how act can reach a dialog while the code under test is blocked on it. The timer
            // polls every 100 ms and stops after the first dialog.
            System.Windows.Forms.Timer t = new System.Windows.Forms.Timer { Interval = 100 };
            t.Tick += delegate
            {
                Form d = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal && f.Visible);
                if (d == null) return;
                t.Stop(); t.Dispose();
                act(d);
            };
            t.Start();
        }

        public static string Xdo(string args)
        {
            using (Process p = Process.Start(new ProcessStartInfo("xdotool", args) { UseShellExecute = false, RedirectStandardOutput = true }))
            {
                // Reading all output before WaitForExit keeps xdotool from blocking on a full
                // pipe.
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return output;
            }
        }

        /// <summary>A program of that name first on PATH that writes its arguments into the returned file.</summary>
        public static string Recorder(string name)
        {
            string dir = Path.Combine(Path.GetTempPath(), "rec_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string log = Path.Combine(dir, "args.txt"), exe = Path.Combine(dir, name);
            // Each run appends all its arguments as one line to the log.
            File.WriteAllText(exe, "#!/bin/sh\necho \"$*\" >> '" + log + "'\n");
            Process.Start("chmod", "+x \"" + exe + "\"").WaitForExit();
            // PATH changes for the rest of the process. Each call puts its folder in front, so the
            // newest recorder wins.
            Environment.SetEnvironmentVariable("PATH", dir + ":" + Environment.GetEnvironmentVariable("PATH"));
            return log;
        }

        /// <summary>A screen-sized white bitmap with black words printed at (x, y).</summary>
        public static Bitmap Screen(string words = null, int x = 100, int y = 100)
        {
            Rectangle vs = SystemInformation.VirtualScreen;
            // Sized to the virtual screen, so pixel positions match screen coordinates.
            Bitmap b = new Bitmap(vs.Width, vs.Height);
            using (Graphics g = Graphics.FromImage(b))
            {
                g.Clear(Color.White);
                if (words != null)
                    using (Font f = new Font(FontFamily.GenericSansSerif, 40, FontStyle.Regular, GraphicsUnit.Pixel))
                        g.DrawString(words, f, Brushes.Black, x, y);
            }
            return b;
        }

        public static Settings NewSettings()
        {
            Settings s = new Settings();
            // AutoOcr and ArrowText are off so a capture starts neither OCR nor a text box.
            // SaveFolder is a new path that does not exist yet.
            s.AutoOcr = false; s.ArrowText = false;
            s.SaveFolder = Path.Combine(Path.GetTempPath(), "shots_" + Guid.NewGuid().ToString("N"));
            return s;
        }
    }

    // The picker with its protected input handlers open to the tests.
    internal class Picker : OverlayForm
    {
        /// <summary>
        /// Shows the form and pumps for 100 ms so it is on screen before tests send input.
        /// </summary>
        public Picker(Bitmap shot, Settings st) : base(shot, st) { Show(); Ui.Pump(100); }
        public void Down(int x, int y, MouseButtons b = MouseButtons.Left) { OnMouseDown(new MouseEventArgs(b, 1, x, y, 0)); }
        public void Move(int x, int y) { OnMouseMove(new MouseEventArgs(MouseButtons.Left, 0, x, y, 0)); }
        public void Up(int x, int y, MouseButtons b = MouseButtons.Left) { OnMouseUp(new MouseEventArgs(b, 1, x, y, 0)); }
        /// <summary>
        /// A drag sends one move at the midpoint before the final move and release.
        /// </summary>
        public void Drag(int x1, int y1, int x2, int y2) { Down(x1, y1); Move((x1 + x2) / 2, (y1 + y2) / 2); Move(x2, y2); Up(x2, y2); }
        public void Wheel(int delta) { OnMouseWheel(new MouseEventArgs(MouseButtons.None, 0, 0, 0, delta)); }
        /// <summary>
        /// Sends the key through ProcessCmdKey with an empty Message and returns whether the form
        /// handled it.
        /// </summary>
        public bool Key(Keys k) { Message m = new Message(); return ProcessCmdKey(ref m, k); }
        /// <summary>
        /// Rectangle.Empty when hasSel is false, whatever sel holds.
        /// </summary>
        public Rectangle Sel { get { return Ui.Get<bool>(this, "hasSel") ? Ui.Get<Rectangle>(this, "sel") : Rectangle.Empty; } }
        public Bitmap Render() { return (Bitmap)Ui.Call(this, "RenderFinal"); }
        public readonly System.Collections.Generic.List<Rectangle> Invalidations = new System.Collections.Generic.List<Rectangle>();
        /// <summary>
        /// Records every invalidated rectangle so tests can check which areas get repainted.
        /// </summary>
        protected override void OnInvalidated(InvalidateEventArgs e) { Invalidations.Add(e.InvalidRect); base.OnInvalidated(e); }
    }
}

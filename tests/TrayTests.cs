/*
 * Drives a TrayContext in-process through its tray icon, its menu and the global PrtScn hook,
 * using xdotool for real key presses and Ui reflection for private fields. NewTray deletes the
 * settings file first, so every tray starts from defaults. Exit closes open forms and then clicks
 * the menu's Exit item. Every test calls Exit in finally, so the hook and icon are released before
 * the next test. Calls to explorer.exe go to a recording script, and saves go to a fresh temp
 * folder.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace GarroNia
{
    // The tray, its menu and the PrtScn key, as TrayContext joins them.
    public class TrayTests
    {
        internal static void Exit(TrayContext tc)
        {
            // Forms are closed first so no picker or welcome window outlives the context. The null
            // check covers a tray whose menu has already gone after an earlier Exit.
            foreach (Form f in Ui.Open<Form>()) f.Close();
            NotifyIcon tray = Ui.Get<NotifyIcon>(tc, "tray");
            if (tray.ContextMenuStrip != null) Ui.Item(tray.ContextMenuStrip.Items, "Exit").PerformClick();
        }

        internal static TrayContext NewTray(bool autostart)
        {
            File.Delete(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "GarroNia", "ayarlar.txt"));
            // An autostart tray opens no welcome window, as StartTests shows.
            return new TrayContext(autostart, false);
        }

        static ToolStripItemCollection Menu(TrayContext tc) { return Ui.Get<NotifyIcon>(tc, "tray").ContextMenuStrip.Items; }

        /// <summary>The balloon that Mono's NotifyIcon shows last.</summary>
        internal static Form Balloon()
        {
            // The wait does not assert. If no balloon appeared, Last throws; if several are open,
            // it picks the newest.
            Ui.WaitFor(() => Ui.Open<Form>().Any(f => f.GetType().Name == "BalloonWindow"), 3000);
            return Ui.Open<Form>().Last(f => f.GetType().Name == "BalloonWindow");
        }

        static OverlayForm WaitForPicker()
        {
            // Exactly one picker must be open.
            Assert.True(Ui.WaitFor(() => Ui.Open<OverlayForm>().Length == 1));
            return Ui.Open<OverlayForm>()[0];
        }

        [Fact]
        public void PrintScreenMenuAndTryNowOpenThePickerOverTheScreen()
        {
            TrayContext tc = NewTray(false);
            try
            {
                WelcomeForm w = Ui.Open<WelcomeForm>().Single();
                // The pump lets the welcome window paint before the key press makes the picker
                // take its screenshot.
                Ui.Pump(300);
                Ui.Xdo("key Print");
                OverlayForm o = WaitForPicker();
                // The shot is indexed in screen coordinates. A pixel just inside the welcome
                // window must be FlatBtn.Bg, which shows the shot captured what was on screen.
                Point inside = w.PointToScreen(new Point(3, 3));
                Color c = Ui.Get<Bitmap>(o, "shot").GetPixel(inside.X, inside.Y);
                Assert.Equal(FlatBtn.Bg.ToArgb(), c.ToArgb());
                // A second PrtScn while the picker is open must not open another one.
                Ui.Xdo("key Print");
                Ui.Pump(300);
                Assert.Same(o, Ui.Open<OverlayForm>().Single());
                o.Close();
                // The menu item, a left click on the tray icon and the try button each open a
                // picker. The try button also disposes the welcome window.
                Ui.Item(Menu(tc), "Capture an area").PerformClick();
                WaitForPicker().Close();
                Ui.Call(Ui.Get<NotifyIcon>(tc, "tray"), "OnMouseClick", new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0));
                WaitForPicker().Close();
                Ui.Call(Ui.Get<FlatBtn>(w, "tryBtn"), "OnClick", EventArgs.Empty);
                Assert.True(w.IsDisposed);
                WaitForPicker().Close();
            }
            finally { Exit(tc); }
        }

        [Fact]
        public void ShiftPrintScreenSavesTheWholeScreenWithSignature()
        {
            // Recorder puts a script named explorer.exe first on PATH, so the balloon click's
            // arguments land in log.
            string log = Ui.Recorder("explorer.exe");
            TrayContext tc = NewTray(true);
            try
            {
                Settings st = Ui.Get<Settings>(tc, "st");
                // A new, not yet existing folder means exactly one file appears, and that the save
                // creates the folder.
                st.SaveFolder = Ui.NewSettings().SaveFolder;
                st.Watermark = true;
                // Shift+PrtScn saves the whole screen at once, with no picker.
                Ui.Xdo("keydown Shift_L key Print keyup Shift_L");
                Assert.True(Ui.WaitFor(() => Directory.Exists(st.SaveFolder) && Directory.GetFiles(st.SaveFolder).Length == 1));
                Assert.Empty(Ui.Open<OverlayForm>());
                string path = Directory.GetFiles(st.SaveFolder).Single();
                Assert.Matches(@"GarroNia_[-_0-9]+\.png$", path);
                Ui.Pump(200);
                using (Bitmap b = new Bitmap(path))
                {
                    // The image spans the virtual screen. With Watermark on, the pixel 30 px from
                    // the right and 20 px from the bottom must be bright, and the top centre must
                    // be dark.
                    Assert.Equal(SystemInformation.VirtualScreen.Size, b.Size);
                    Assert.True(b.GetPixel(b.Width - 30, b.Height - 20).GetBrightness() > 0.8f);
                    Assert.True(b.GetPixel(b.Width / 2, 5).GetBrightness() < 0.2f);
                }
                // The capture is also placed on the clipboard.
                Assert.True(Clipboard.ContainsImage());
                NotifyIcon tray = Ui.Get<NotifyIcon>(tc, "tray");
                Form balloon = Balloon();
                Assert.Equal("Full screen saved", Ui.Get<string>(balloon, "title"));
                Assert.StartsWith(path, balloon.Text);
                // Clicking the balloon runs explorer.exe with "/select," and the saved path.
                Ui.Call(tray, "OnBalloonTipClicked", EventArgs.Empty);
                Assert.True(Ui.WaitFor(() => File.Exists(log)));
                Assert.Equal("/select," + path, File.ReadAllText(log).Trim());
            }
            finally { Exit(tc); }
        }

        [Fact]
        public void CheckItemsAndLanguagesAreSaved()
        {
            TrayContext tc = NewTray(true);
            try
            {
                // Defaults are AutoOcr and ArrowText on and Watermark off, so one click flips
                // each. Load right after shows that every click saves at once.
                Ui.Item(Menu(tc), "Read text in the selection").PerformClick();
                Ui.Item(Menu(tc), "Open a text box after").PerformClick();
                Ui.Item(Menu(tc), "Add GarroNia badge").PerformClick();
                Settings r = Settings.Load();
                Assert.False(r.AutoOcr); Assert.False(r.ArrowText); Assert.True(r.Watermark);

                ToolStripMenuItem ocr = Ui.Item(Menu(tc), "OCR language");
                Ui.Item(ocr.DropDownItems, "Türkçe").PerformClick();
                Assert.Equal("tr", Settings.Load().OcrLang);
                // Only one OCR language is checked at a time.
                Assert.Equal(new[] { "Türkçe" }, ocr.DropDownItems.OfType<ToolStripMenuItem>().Where(i => i.Checked).Select(i => i.Text));
                // "Windows default" is stored as an empty OcrLang.
                Ui.Item(ocr.DropDownItems, "Windows default").PerformClick();
                Assert.Equal("", Settings.Load().OcrLang);

                // Choosing Deutsch sets T.Lang, saves it, and retranslates both the menu and the
                // tooltip. Item matches by prefix, which finds the renamed "Sprache (Language)"
                // entry.
                Ui.Item(Ui.Item(Menu(tc), "Language").DropDownItems, "Deutsch").PerformClick();
                Assert.Equal("de", T.Lang);
                Assert.Equal("de", Settings.Load().UiLang);
                Assert.Equal("Bereich aufnehmen", Menu(tc)[0].Text);
                Assert.Equal("GarroNia — mit PrtScn aufnehmen", Ui.Get<NotifyIcon>(tc, "tray").Text);
                Assert.NotNull(Ui.Item(Menu(tc), "Sprache (Language)"));
            }
            finally { T.Set("en"); Exit(tc); }
        }

        [Fact]
        public void SaveFolderCanBeOpenedAndChanged()
        {
            string log = Ui.Recorder("explorer.exe");
            TrayContext tc = NewTray(true);
            try
            {
                Settings st = Ui.Get<Settings>(tc, "st");
                // The menu item creates the folder if it is missing and passes its path to
                // explorer.exe.
                string folder = st.SaveFolder = Ui.NewSettings().SaveFolder;
                Ui.Item(Menu(tc), "Open save folder").PerformClick();
                Assert.True(Directory.Exists(folder));
                Assert.True(Ui.WaitFor(() => File.Exists(log)));
                Assert.Equal(folder, File.ReadAllText(log).Trim());

                // The trailing slash is trimmed so the stored path can be compared exactly.
                string other = Path.GetTempPath().TrimEnd('/');
                Ui.Answer(d =>
                {
                    // The dialog form keeps its FolderBrowserDialog in a field named owner.
                    // Setting SelectedPath there and accepting stands for a user's pick.
                    Ui.Get<FolderBrowserDialog>(d, "owner").SelectedPath = other;
                    d.AcceptButton.PerformClick();
                });
                // PerformClick blocks while the dialog is modal. Answer's timer fires inside that
                // dialog's message loop.
                Ui.Item(Menu(tc), "Change save folder").PerformClick();
                Assert.Equal(other, Settings.Load().SaveFolder);
            }
            finally { Exit(tc); }
        }

        [Fact]
        public void StartWithWindowsWritesTheRunValue()
        {
            TrayContext tc = NewTray(true);
            try
            {
                ToolStripMenuItem item = Ui.Item(Menu(tc), "Start with Windows");
                Assert.False(TrayContext.IsStartup());
                item.PerformClick();
                Assert.True(TrayContext.IsStartup());
                // The Run value must be the quoted executable path followed by --autostart.
                using (var k = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run"))
                    Assert.Equal("\"" + Application.ExecutablePath + "\" --autostart", k.GetValue("GarroNia"));
                item.PerformClick();
                Assert.False(TrayContext.IsStartup());
            }
            finally { TrayContext.SetStartup(false); Exit(tc); }
        }

        [Fact]
        public void ExitUnhooksClosesThePickerAndSaves()
        {
            // There is no finally, because Exit is the step under test.
            TrayContext tc = NewTray(true);
            // FontPx is changed only in memory. Reading 30 after Exit shows that Exit saves the
            // settings.
            Ui.Get<Settings>(tc, "st").FontPx = 30;
            Ui.Item(Menu(tc), "Capture an area").PerformClick();
            OverlayForm o = WaitForPicker();
            NotifyIcon tray = Ui.Get<NotifyIcon>(tc, "tray");
            Ui.Item(Menu(tc), "Exit").PerformClick();
            Assert.True(o.IsDisposed);
            Assert.False(tray.Visible);
            Assert.Equal(30f, Settings.Load().FontPx);
            // A new hook can take the key, so Exit released it.
            using (KeyboardHook h = new KeyboardHook()) Assert.True(h.Ok);
        }
    }
}

/*
 * Covers program start-up: a first run that installs itself under HOME and relaunches, the splash
 * that runs work off the UI thread, the tray and welcome window in normal, autostart and
 * second-instance modes, and the one-time error report. The first test starts a real mono process,
 * then finds the relaunched copy through /proc and its window through xdotool. The others drive
 * TrayContext, WelcomeForm, SplashForm and Program in-process and read their private fields
 * through Ui.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace GarroNia
{
    // Starting the program, the splash, the welcome window and error reports.
    public class StartTests
    {
        /// <summary>
        /// /proc stores a process's arguments separated by NUL characters. Turning them into spaces
        /// lets a plain Contains match "path --updated". A process that has gone, or an unreadable
        /// entry, gives "".
        /// </summary>
        static string Cmdline(string pid)
        {
            try { return File.ReadAllText("/proc/" + pid + "/cmdline").Replace('\0', ' '); } catch { return ""; }
        }

        [Fact]
        public void FirstStartInstallsAndRelaunchesTheUpdatedCopy()
        {
            // A fresh HOME for each run means the install path is always empty at first, so the
            // test sees a real first start.
            string home = Path.Combine(Path.GetTempPath(), "home_" + Guid.NewGuid().ToString("N"));
            string built = Path.Combine(Path.GetDirectoryName(typeof(Program).Assembly.Location), "GarroNia.exe");
            string installed = Path.Combine(home, ".local/share/Programs/GarroNia/GarroNia.exe");
            ProcessStartInfo psi = new ProcessStartInfo("mono", "\"" + built + "\"") { UseShellExecute = false };
            psi.EnvironmentVariables["HOME"] = home;
            string copy = null;
            try
            {
                using (Process first = Process.Start(psi))
                {
                    // The first process must still be running after 800 ms. It must then exit with
                    // code 0 on its own within 20 s.
                    Thread.Sleep(800);
                    Assert.False(first.HasExited);
                    Assert.True(first.WaitForExit(20000));
                    Assert.Equal(0, first.ExitCode);
                }
                // The installed copy must be byte-for-byte the built executable.
                Assert.Equal(File.ReadAllBytes(built), File.ReadAllBytes(installed));
                // The relaunched copy is found by its command line. Its pid is kept in copy so the
                // finally can kill it even if a later assertion fails.
                Assert.True(Ui.WaitFor(() => (copy = Directory.GetDirectories("/proc").Select(Path.GetFileName)
                    .FirstOrDefault(p => Cmdline(p).Contains(installed + " --updated"))) != null));
                string title = "Updated: version " + Installer.Mine;
                // The updated copy's window title carries Installer.Mine. xdotool search prints
                // matching window ids, so any output means the window exists.
                Assert.True(Ui.WaitFor(() => Ui.Xdo("search --name \"" + title + "\"").Trim().Length > 0, 15000));
            }
            finally { if (copy != null) Process.Start("kill", copy).WaitForExit(); }
        }

        [Fact]
        public void NormalStartShowsSplashTrayAndWelcome()
        {
            Stopwatch sw = Stopwatch.StartNew();
            int worker = 0;
            // RunWhile blocks until the work ends, even past its 200 ms minimum, and runs the work
            // on a thread other than the caller's.
            SplashForm.RunWhile(() => { Thread.Sleep(500); worker = Thread.CurrentThread.ManagedThreadId; }, 200);
            Assert.True(sw.ElapsedMilliseconds >= 500);
            Assert.NotEqual(Thread.CurrentThread.ManagedThreadId, worker);
            sw.Restart();
            // With no work, the splash stays for the 300 ms minimum and then returns, well within
            // 3 s.
            SplashForm.RunWhile(null, 300);
            Assert.InRange(sw.ElapsedMilliseconds, 300, 3000);

            // NewTray(false) is a normal start, so exactly one welcome window must be open.
            TrayContext tc = TrayTests.NewTray(false);
            try
            {
                Assert.True(Ui.Get<NotifyIcon>(tc, "tray").Visible);
                WelcomeForm w = Ui.Open<WelcomeForm>().Single();
                Assert.Equal("GarroNia is ready!", Ui.Get<Label>(w, "head").Text);
                Assert.StartsWith("You're all set.", Ui.Get<Label>(w, "hookText").Text);
                Assert.Equal(4, Ui.Get<Label>(w, "bullets").Text.Split('\n').Length);
                Assert.Equal("Try it now", Ui.Get<FlatBtn>(w, "tryBtn").Text);

                // Toggling the checkbox writes or removes the startup entry at once, with no OK
                // needed.
                CheckBox startup = Ui.Get<CheckBox>(w, "startup");
                startup.Checked = true;
                Assert.True(TrayContext.IsStartup());
                startup.Checked = false;
                Assert.False(TrayContext.IsStartup());

                // Choosing Arabic saves UiLang "ar", retranslates the open welcome window and
                // flips it to right-to-left. It also retranslates the first item of the tray menu.
                Ui.Get<ComboBox>(w, "lang").SelectedItem = "العربية";
                Assert.Equal("ar", Settings.Load().UiLang);
                Assert.Equal("GarroNia جاهز!", Ui.Get<Label>(w, "head").Text);
                Assert.Equal(RightToLeft.Yes, w.RightToLeft);
                Assert.Equal("التقاط منطقة", Ui.Get<NotifyIcon>(tc, "tray").ContextMenuStrip.Items[0].Text);

                // OK disposes the welcome window. A later T.Set still updates the tray tooltip.
                Ui.Call(Ui.Get<FlatBtn>(w, "ok"), "OnClick", EventArgs.Empty);
                Assert.True(w.IsDisposed);
                T.Set("de");
                Assert.Equal("GarroNia — mit PrtScn aufnehmen", Ui.Get<NotifyIcon>(tc, "tray").Text);
            }
            finally { T.Set("en"); TrayTests.Exit(tc); }
        }

        [Fact]
        public void AutostartShowsNoWelcomeAndWarnsWhenTheKeyIsTaken()
        {
            // A hook held elsewhere takes the PrtScn key first, so the tray's own hook fails. In
            // autostart no welcome window opens, so the warning comes as a tray balloon.
            using (KeyboardHook other = new KeyboardHook())
            {
                Assert.True(other.Ok);
                TrayContext tc = TrayTests.NewTray(true);
                try
                {
                    Assert.False(Ui.Get<KeyboardHook>(tc, "hook").Ok);
                    Assert.Empty(Ui.Open<WelcomeForm>());
                    Assert.Equal("The PrtScn key could not be registered. Click the tray icon to capture.", TrayTests.Balloon().Text);
                }
                finally { TrayTests.Exit(tc); }
            }
            // Once the other hook is disposed, a new tray gets the key, and autostart still shows
            // no welcome window.
            TrayContext ok = TrayTests.NewTray(true);
            try { Assert.True(Ui.Get<KeyboardHook>(ok, "hook").Ok); Assert.Empty(Ui.Open<WelcomeForm>()); }
            finally { TrayTests.Exit(ok); }
        }

        [Fact]
        public void SecondStartShowsTheAlreadyRunningWelcome()
        {
            // These arguments give the already-running variant: its own heading and title, and no
            // try button.
            using (WelcomeForm w = new WelcomeForm(true, true, null))
            {
                w.Show();
                Assert.Equal("GarroNia is already running", Ui.Get<Label>(w, "head").Text);
                Assert.Equal("GarroNia — Already running", w.Text);
                Assert.Null(Ui.Get<FlatBtn>(w, "tryBtn"));
            }
            // With the fourth argument true, the heading shows the updated version, and the hook
            // text reports the failed key registration.
            using (WelcomeForm w = new WelcomeForm(false, false, null, true))
            {
                Assert.Equal("GarroNia updated (" + Installer.Mine + ")", Ui.Get<Label>(w, "head").Text);
                Assert.StartsWith("The Print Screen key could not be registered.", Ui.Get<Label>(w, "hookText").Text);
            }
        }

        [Fact]
        public void AnErrorIsLoggedAndReportedOnce()
        {
            string log = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "GarroNia", "hata.txt");
            File.Delete(log);
            int boxes = 0;
            string shown = null;
            // Answer runs inside the first message box. A second ReportError made there must open
            // no other modal box and write nothing to the log.
            Ui.Answer(d =>
            {
                boxes = Ui.Open<Form>().Count(f => f.Modal);
                shown = d.Text + "|" + Ui.Get<string>(d, "msgbox_text");
                Program.ReportError(new InvalidOperationException("again"));
                // The minus 1 leaves out the box already counted.
                boxes += Ui.Open<Form>().Count(f => f.Modal) - 1;
                d.Close();
            });
            Program.ReportError(new InvalidOperationException("boom"));
            Assert.Equal(1, boxes);
            string text = File.ReadAllText(log);
            Assert.Contains("System.InvalidOperationException: boom", text);
            Assert.DoesNotContain("again", text);
            // The box's caption is the program name. Its text holds the error message and then the
            // log path.
            Assert.Equal("GarroNia|GarroNia ran into an error:\r\n\r\nboom\r\n\r\nDetails: " + log, shown);
        }
    }
}

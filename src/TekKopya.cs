/*
 * Starts the GarroNia tray program as a single running copy and, when it runs from anywhere other
 * than its per-user install folder, copies itself there and relaunches the copy. Main sets up
 * error handling, DPI awareness and the UI language, then either hands off to
 * Installer.InstallAndRelaunch and exits, or takes a named mutex and runs TrayContext. When the
 * mutex is already held, Installer.CloseOlderInstances kills lower-versioned copies so this one
 * can take over. The flags --autostart and --updated carry how a process was started from one copy
 * to the next. Errors are appended to one log file under the roaming application-data folder,
 * quietly through Log or with a message box through ReportError.
 */
using System;
using System.Diagnostics;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace GarroNia
{
    static class Program
    {
        public const string AppName = "GarroNia";

        [DllImport("user32.dll")] static extern bool SetProcessDPIAware();
        [DllImport("user32.dll")] static extern bool SetProcessDpiAwarenessContext(IntPtr v);
        [DllImport("shcore.dll")] static extern int SetProcessDpiAwareness(int v);

        [STAThread]
        static void Main(string[] args)
        {
            bool fromStartup = Array.IndexOf(args, "--autostart") >= 0;
            // A packaged build started within 180000 ms (three minutes) of boot also counts as a
            // startup launch. The uint cast keeps the test sound after TickCount wraps negative at
            // about 24.9 days of uptime: -5 becomes about 4.29 billion and fails the test instead
            // of passing it.
            if (!fromStartup && Util.IsPackaged && (uint)Environment.TickCount < 180000u)
                fromStartup = true;

            // Handlers are attached before any form exists, so UI-thread exceptions go to
            // ThreadException instead of ending the process. The AppDomain event's object may not
            // be an Exception, and in that case null reaches ReportError.
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
            Application.ThreadException += (sender, e) => ReportError(e.Exception);
            AppDomain.CurrentDomain.UnhandledException += (sender, e) =>
            {
                ReportError(e.ExceptionObject as Exception);
            };
            // --updated: started by the freshly installed copy
            bool updated = Array.IndexOf(args, "--updated") >= 0;

            // DPI awareness is set before any window is created, because it applies to the whole
            // process.
            SetDpi();
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // A failed settings load is ignored, and T.Lang keeps its prior value.
            try { T.Lang = Settings.Load().UiLang; } catch { }

            // The splash is wanted only for a manual start, not for autostart or a relaunch by the
            // installer.
            bool wantSplash = !fromStartup && !updated;
            // An unpackaged copy outside the install folder tries to install itself. When
            // InstallAndRelaunch reports a launched copy, this process exits; otherwise it keeps
            // running from where it is.
            if (!Util.IsPackaged && !Installer.RunningFromInstallDir)
            {
                bool installedNow = false;
                if (wantSplash) SplashForm.RunWhile(() => { installedNow = Installer.InstallAndRelaunch(true); }, 1600);
                else installedNow = Installer.InstallAndRelaunch(false);
                if (installedNow) return;
            }
            else if (wantSplash)
                SplashForm.RunWhile(null, 1400);

            bool owned;
            // Passing initiallyOwned true requests the mutex on creation; owned comes back false
            // when another process already holds it.
            using (Mutex mutex = new Mutex(true, "GarroNia_TekKopya_7f3a91", out owned))
            {
                // When another copy holds the mutex and at least one older copy was killed, wait
                // up to 5 seconds for it to be released. A killed holder leaves the mutex
                // abandoned, which WaitOne reports by throwing although this thread now owns it,
                // so that case counts as acquired. Taking over this way is passed on as updated.
                if (!owned && Installer.CloseOlderInstances())
                {
                    try { owned = mutex.WaitOne(5000); }
                    catch (AbandonedMutexException) { owned = true; }
                    if (owned) updated = true;
                }
                // Still not owned: a current or newer copy keeps running, so this process only
                // shows WelcomeForm and exits without the tray.
                if (!owned)
                {
                    Application.Run(new WelcomeForm(true, true, null));
                    return;
                }
                Application.Run(new TrayContext(fromStartup, updated));
                // Keeps the mutex referenced until Application.Run returns, so it stays held for
                // the whole tray session.
                GC.KeepAlive(mutex);
            }
        }

        /// <summary>
        /// Appends a timestamp, the caller's label and the full exception text to hata.txt. Every
        /// failure, an unwritable folder included, is swallowed, so logging never throws into the
        /// caller.
        /// </summary>
        public static void Log(string what, Exception ex)
        {
            try
            {
                string dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), AppName);
                Directory.CreateDirectory(dir);
                File.AppendAllText(Path.Combine(dir, "hata.txt"),
                    DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + "  " + what + "\r\n" + ex + "\r\n\r\n", Encoding.UTF8);
            }
            catch { }
        }

        /// <summary>
        /// Guards against re-entry, since an exception raised while logging or showing the box
        /// would call ReportError again; the flag is reset at the end.
        /// </summary>
        static bool reporting;
        public static void ReportError(Exception ex)
        {
            if (reporting) return;
            reporting = true;
            // path stays empty when building the folder path or creating the folder throws, and
            // the message box then leaves out the details line.
            string path = string.Empty;
            try
            {
                string dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), AppName);
                Directory.CreateDirectory(dir);
                path = Path.Combine(dir, "hata.txt");
                File.AppendAllText(path, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + "\r\n" + ex + "\r\n\r\n", Encoding.UTF8);
            }
            catch { }
            try
            {
                // A null exception, possible from the AppDomain handler, is shown as unknown-error
                // text instead of being dereferenced.
                MessageBox.Show(T.S("GarroNia bir hatayla karşılaştı:\r\n\r\n") + (ex == null ? T.S("Bilinmeyen hata") : ex.Message) +
                    (path.Length > 0 ? T.S("\r\n\r\nAyrıntılar: ") + path : string.Empty),
                    AppName, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch { }
            reporting = false;
        }

        static void SetDpi()
        {
            // Each call is wrapped because older Windows versions lack the entry point and throw.
            // SetProcessDpiAwareness returns an HRESULT where 0 means success.
            try { if (SetProcessDpiAwarenessContext(new IntPtr(-4))) return; } catch { } // Per-Monitor v2
            try { if (SetProcessDpiAwareness(2) == 0) return; } catch { }               // Per-Monitor
            try { SetProcessDPIAware(); } catch { }
        }
    }

    // Installs the program into %LOCALAPPDATA%\Programs\GarroNia and relaunches it from there.
    static class Installer
    {
        /// <summary>
        /// Per-user folder under local application data. RunningFromInstallDir compares full paths
        /// case-insensitively and gives false if either path cannot be resolved.
        /// </summary>
        public static string InstallDir
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Programs", "GarroNia"); }
        }

        public static string InstalledExe
        {
            get { return Path.Combine(InstallDir, "GarroNia.exe"); }
        }

        public static bool RunningFromInstallDir
        {
            get
            {
                try { return string.Equals(Path.GetFullPath(Application.ExecutablePath), Path.GetFullPath(InstalledExe), StringComparison.OrdinalIgnoreCase); }
                catch { return false; }
            }
        }

        static Version FileVer(string path)
        {
            try
            {
                string fv = System.Diagnostics.FileVersionInfo.GetVersionInfo(path).FileVersion;
                Version v;
                if (!string.IsNullOrEmpty(fv) && Version.TryParse(fv, out v)) return v;
            }
            catch { }
            return new Version(0, 0, 0, 0);
        }

        /// <summary>
        /// Version of the running assembly, compared against the FileVer results of other files.
        /// </summary>
        internal static Version Mine
        {
            get { return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version; }
        }

        // Closes other running copies whose version is older than this one (or unknown).
        public static bool CloseOlderInstances()
        {
            bool closed = false;
            int me = Process.GetCurrentProcess().Id;
            // Every other process whose name starts with GarroNia is killed unless its exe path
            // can be read and that file's version is at least Mine; an unreadable path also means
            // a kill. closed turns true once a kill and the 3-second wait run without throwing,
            // even if the wait times out.
            foreach (Process p in Process.GetProcesses())
            {
                try
                {
                    if (p.Id == me || !p.ProcessName.StartsWith("GarroNia", StringComparison.OrdinalIgnoreCase)) continue;
                    string fn = null;
                    try { fn = p.MainModule.FileName; }
                    catch { }
                    if (fn != null && FileVer(fn) >= Mine) continue;
                    p.Kill();
                    p.WaitForExit(3000);
                    closed = true;
                }
                catch { }
                finally { p.Dispose(); }
            }
            return closed;
        }

        /// <summary>
        /// Installs this version if no newer one is installed, then launches the installed copy.
        /// Returns false if nothing was launched (startup continues normally).
        /// </summary>
        public static bool InstallAndRelaunch(bool waitForWindow)
        {
            try
            {
                string exe = InstalledExe;
                // Only a strictly higher installed version wins, and it is launched without
                // --updated; an equal version is copied over again.
                if (File.Exists(exe) && FileVer(exe) > Mine)
                {
                    // Already installed newer version — start that one and quit for now.
                    Launch(exe, "", waitForWindow);
                    return true;
                }

                // The older version is closed before writing over it.
                CloseOlderInstances();
                Directory.CreateDirectory(InstallDir);
                bool copied = false;
                // Up to 15 copy attempts 300 ms apart, about 4.5 seconds of waiting at most. On
                // the third IO failure (i == 2), copies running from the installed exe are killed
                // so the file can be replaced; access-denied failures skip that. Only the last
                // failure is logged.
                for (int i = 0; i < 15 && !copied; i++)
                {
                    try
                    {
                        File.Copy(Application.ExecutablePath, exe, true);
                        copied = true;
                    }
                    catch (IOException ex)
                    {
                        if (i == 2) CloseSameInstalled();
                        if (i == 14) Program.Log("Kurulum: dosya kopyalanamadı", ex);
                        Thread.Sleep(300);
                    }
                    catch (UnauthorizedAccessException ex)
                    {
                        if (i == 14) Program.Log("Kurulum: erişim engellendi", ex);
                        Thread.Sleep(300);
                    }
                }
                // If every attempt fails, false lets Main carry on from the current location.
                if (!copied) return false;

                CreateStartMenuShortcut(exe);
                // --updated makes the new copy skip the splash and reach TrayContext as updated.
                Launch(exe, "--updated", waitForWindow);
                return true;
            }
            catch (Exception ex)
            {
                Program.Log("Kurulum başarısız", ex);
                return false;
            }
        }

        // Closes running copies started from the install directory so the file can be overwritten.
        static void CloseSameInstalled()
        {
            int me = Process.GetCurrentProcess().Id;
            foreach (Process p in Process.GetProcesses())
            {
                try
                {
                    if (p.Id == me || !p.ProcessName.StartsWith("GarroNia", StringComparison.OrdinalIgnoreCase)) continue;
                    string fn = null;
                    try { fn = p.MainModule.FileName; } catch { }
                    // Matches by full path rather than version, so even a newer installed copy is
                    // killed here.
                    if (fn != null && string.Equals(Path.GetFullPath(fn), Path.GetFullPath(InstalledExe), StringComparison.OrdinalIgnoreCase))
                    {
                        p.Kill();
                        p.WaitForExit(3000);
                    }
                }
                catch { }
                finally { p.Dispose(); }
            }
        }

        /// <summary>
        /// The exe is started directly, with its own folder as working directory. With
        /// waitForWindow the call blocks until the new process reaches input idle or 6 seconds
        /// pass; the throw from a process without a message loop is ignored.
        /// </summary>
        static void Launch(string exe, string args, bool waitForWindow)
        {
            ProcessStartInfo psi = new ProcessStartInfo(exe, args);
            psi.UseShellExecute = false;
            psi.WorkingDirectory = Path.GetDirectoryName(exe);
            using (Process p = Process.Start(psi))
            {
                if (waitForWindow && p != null)
                {
                    try { p.WaitForInputIdle(6000); } catch { }
                }
            }
        }

        /// <summary>
        /// Writes GarroNia.lnk in the user's Start Menu Programs folder through late-bound
        /// WScript.Shell calls. If the ProgID is not registered or any call fails, no shortcut is
        /// made and nothing is reported. IconLocation ",0" picks the exe's first icon.
        /// </summary>
        static void CreateStartMenuShortcut(string target)
        {
            object shell = null;
            object link = null;
            try
            {
                string lnk = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Programs), "GarroNia.lnk");
                Type t = Type.GetTypeFromProgID("WScript.Shell");
                if (t == null) return;
                shell = Activator.CreateInstance(t);
                link = t.InvokeMember("CreateShortcut", System.Reflection.BindingFlags.InvokeMethod, null, shell, new object[] { lnk });
                Type lt = link.GetType();
                lt.InvokeMember("TargetPath", System.Reflection.BindingFlags.SetProperty, null, link, new object[] { target });
                lt.InvokeMember("WorkingDirectory", System.Reflection.BindingFlags.SetProperty, null, link, new object[] { Path.GetDirectoryName(target) });
                lt.InvokeMember("IconLocation", System.Reflection.BindingFlags.SetProperty, null, link, new object[] { target + ",0" });
                lt.InvokeMember("Description", System.Reflection.BindingFlags.SetProperty, null, link, new object[] { T.S("GarroNia - ekran görüntüsü aracı") });
                lt.InvokeMember("Save", System.Reflection.BindingFlags.InvokeMethod, null, link, null);
            }
            catch { }
            finally
            {
                // Both COM objects are released in finally, link before shell, whether or not
                // saving succeeded.
                if (link != null) try { Marshal.FinalReleaseComObject(link); } catch { }
                if (shell != null) try { Marshal.FinalReleaseComObject(shell); } catch { }
            }
        }
    }
}

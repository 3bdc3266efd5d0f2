/*
 * Runs the app from the notification area. The constructor loads settings, builds the tray icon
 * and its menu, installs a keyboard hook, and shows a welcome window unless started automatically.
 * Menu clicks and tray left-clicks go through Delayed, which waits 250 ms before calling Capture;
 * PrintScreen presses reach Capture directly via BeginInvoke on a hidden control. Capture grabs
 * the whole virtual screen and either saves it at once (full mode) or hands it to a single
 * OverlayForm that reports back through Notify. One Settings object is shared by the menu, the
 * overlay and exit, and each of them saves it after changing it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;

namespace GarroNia
{
    // Sistem tepsisi + PrtScn. PrtScn tuşu kancayla alınır.
    internal class TrayContext : ApplicationContext
    {
        /// <summary>
        /// Per-user Run key. IsStartup and SetStartup read and write a "GarroNia" value under it.
        /// </summary>
        private const string RunKey = @"Software\Microsoft\Windows\CurrentVersion\Run";

        private readonly NotifyIcon tray;
        private readonly KeyboardHook hook;
        private readonly Settings st;
        private readonly Control invoker;       // kanca olayını UI iş parçacığına kaydırır
        /// <summary>
        /// At most one overlay exists at a time. Capture sets this field and FormClosed clears it,
        /// so Capture can tell whether an overlay is already open.
        /// </summary>
        private OverlayForm overlay;
        /// <summary>
        /// This is the file a balloon click reveals in Explorer. It is set by a full-screen save or
        /// by an overlay "Kaydedildi" notification, and it is cleared by any other notification.
        /// </summary>
        private string lastPath;

        public TrayContext(bool autostart, bool updated)
        {
            // Settings are loaded first because BuildMenu reads their flags for the initial check
            // states.
            st = Settings.Load();
            // This only rewrites an existing registration in unpackaged builds. It never turns
            // startup on by itself.
            if (!Util.IsPackaged && IsStartup())
            {
                // Kayıt dosyasındaki komut satırı eskimiş olabilir; her açılışta
                // geçerli .exe'ye güncelle.
                SetStartup(true);
            }

            // Reading Handle forces the window handle to be created on this thread. BeginInvoke in
            // the hook handler needs a created handle and would throw without one.
            invoker = new Control(); invoker.CreateControl();
            IntPtr handle = invoker.Handle;

            tray = new NotifyIcon();
            tray.Icon = Util.MakeIcon();
            tray.Text = T.S("GarroNia — PrtScn ile yakala");
            tray.ContextMenuStrip = BuildMenu();
            tray.Visible = true;
            // On a language change the menu is rebuilt so its texts are translated again. The old
            // strip is disposed only after the tray points at the new one.
            T.Changed += delegate()
            {
                ContextMenuStrip eski = tray.ContextMenuStrip;
                tray.ContextMenuStrip = BuildMenu();
                tray.Text = T.S("GarroNia — PrtScn ile yakala");
                if (eski != null) eski.Dispose();
            };
            // A language chosen in the welcome window is stored and applied the same way as the
            // menu's language items.
            WelcomeForm.LanguageChosen = delegate(string code)
            {
                st.UiLang = code; st.Save(); T.Set(code);
            };
            // A left click starts a region capture. Other buttons are left to the tray's context
            // menu.
            tray.MouseClick += delegate(object s, MouseEventArgs e)
            {
                if (e.Button == MouseButtons.Left) Delayed(false);
            };
            // Explorer's /select argument opens the folder with the file highlighted. A missing
            // file or a failed launch does nothing.
            tray.BalloonTipClicked += delegate
            {
                try
                {
                    if (lastPath != null && File.Exists(lastPath))
                        System.Diagnostics.Process.Start("explorer.exe",
                            "/select,\"" + lastPath + "\"");
                }
                catch { }
            };

            // If the hook constructor throws, the error is reported and KeyboardHook.Empty() is
            // used instead, so later subscription and ExitApp's Dispose need no null checks.
            try { hook = new KeyboardHook(); }
            catch (Exception ex) { Program.ReportError(ex); hook = null; }
            if (hook == null) hook = KeyboardHook.Empty();
            // Capture runs on invoker's thread, which owns the tray and the forms. Shift selects
            // the full-screen save. Unlike the menu paths, there is no delay here.
            hook.PrintScreen += delegate(bool shift)
            {
                invoker.BeginInvoke(new Action(delegate { Capture(shift); }));
            };

            // A manual start shows the welcome window, whose callback starts a delayed region
            // capture. An automatic start stays silent unless the hook failed.
            if (!autostart)
            {
                WelcomeForm w = new WelcomeForm(false, hook.Ok, delegate { Delayed(false); }, updated);
                w.Show();
                Util.ForceForeground(w.Handle);
            }
            else if (!hook.Ok)
            {
                tray.ShowBalloonTip(5000, "GarroNia", T.S("PrtScn tuşu dinlenemedi. Tepsi simgesine tıklayarak yakalayabilirsiniz."), ToolTipIcon.Warning);
            }
        }

        /// <summary>
        /// Builds a fresh menu from the current language and settings; it is called once in the
        /// constructor and again on each T.Changed. Check marks reflect st at build time.
        /// </summary>
        private ContextMenuStrip BuildMenu()
        {
            ContextMenuStrip menu = new ContextMenuStrip();

            ToolStripMenuItem cap = new ToolStripMenuItem(T.S("Alan seç ve yakala"));
            cap.ShortcutKeyDisplayString = "PrtScn";
            // Bold marks the default action, the same one a left click on the icon runs.
            cap.Font = new Font(cap.Font, FontStyle.Bold);
            cap.Click += delegate { Delayed(false); };
            menu.Items.Add(cap);

            ToolStripMenuItem full = new ToolStripMenuItem(T.S("Tam ekranı kaydet"));
            full.ShortcutKeyDisplayString = "Shift+PrtScn";
            full.Click += delegate { Delayed(true); };
            menu.Items.Add(full);
            menu.Items.Add(new ToolStripSeparator());

            ToolStripMenuItem ocrAuto = new ToolStripMenuItem(T.S("Seçili alandaki metni otomatik oku (OCR)"));
            // CheckOnClick toggles the mark, and CheckedChanged stores the new value right away.
            ocrAuto.Checked = st.AutoOcr; ocrAuto.CheckOnClick = true;
            ocrAuto.CheckedChanged += delegate { st.AutoOcr = ocrAuto.Checked; st.Save(); };
            menu.Items.Add(ocrAuto);

            ToolStripMenuItem arrowText = new ToolStripMenuItem(T.S("Ok çizince yazı kutusu aç"));
            arrowText.Checked = st.ArrowText; arrowText.CheckOnClick = true;
            arrowText.CheckedChanged += delegate { st.ArrowText = arrowText.Checked; st.Save(); };
            menu.Items.Add(arrowText);

            ToolStripMenuItem wm = new ToolStripMenuItem(T.S("Görüntüye GarroNia imzası ekle"));
            wm.Checked = st.Watermark; wm.CheckOnClick = true;
            wm.CheckedChanged += delegate { st.Watermark = wm.Checked; st.Save(); };
            menu.Items.Add(wm);

            // English shows only "Language"; other languages add "(Language)" after the translated
            // word so it stays findable.
            ToolStripMenuItem ui = new ToolStripMenuItem(T.Lang == "en" ? "Language" : T.S("Dil") + " (Language)");
            foreach (string[] lp in T.Langs)
            {
                // The code is copied to a local so each item's handler keeps its own value.
                string code = lp[0];
                ToolStripMenuItem li = new ToolStripMenuItem(lp[1]);
                li.Checked = (T.Lang == code);
                li.Click += delegate { st.UiLang = code; st.Save(); T.Set(code); };
                ui.DropDownItems.Add(li);
            }
            menu.Items.Add(ui);

            ToolStripMenuItem lang = new ToolStripMenuItem(T.S("OCR dili"));
            // Entries are (label, code) pairs: first the Windows-default entry, then one per
            // interface language in T.Langs order.
            List<string[]> opts = new List<string[]>();
            opts.Add(new string[] { T.S("Windows varsayılanı"), "" });
            foreach (string[] lp in T.Langs) opts.Add(new string[] { lp[1], lp[0] });
            foreach (string[] opt in opts)
            {
                string code = opt[1];
                ToolStripMenuItem li = new ToolStripMenuItem(opt[0]);
                li.Checked = (st.OcrLang == code);
                // Unchecks every sibling and then checks the clicked one, because this menu is not
                // rebuilt after an OCR language change. Every drop-down entry here is a
                // ToolStripMenuItem, so the foreach cast holds.
                li.Click += delegate
                {
                    st.OcrLang = code; st.Save();
                    foreach (ToolStripMenuItem x in lang.DropDownItems) x.Checked = false;
                    li.Checked = true;
                };
                lang.DropDownItems.Add(li);
            }
            menu.Items.Add(lang);
            menu.Items.Add(new ToolStripSeparator());

            ToolStripMenuItem open = new ToolStripMenuItem(T.S("Kayıt klasörünü aç"));
            open.Click += delegate
            {
                try
                {
                    // The folder is created first so Explorer can open it even before any capture
                    // has been saved.
                    Directory.CreateDirectory(st.SaveFolder);
                    System.Diagnostics.Process.Start("explorer.exe", "\"" + st.SaveFolder + "\"");
                }
                catch { }
            };
            menu.Items.Add(open);

            ToolStripMenuItem folder = new ToolStripMenuItem(T.S("Kayıt klasörünü değiştir…"));
            folder.Click += delegate
            {
                using (FolderBrowserDialog dlg = new FolderBrowserDialog())
                {
                    dlg.SelectedPath = st.SaveFolder;
                    dlg.Description = T.S("Tam ekran görüntülerinin kaydedileceği klasör");
                    // The folder only changes when the dialog returns OK; the using block disposes
                    // the dialog either way.
                    if (dlg.ShowDialog() == DialogResult.OK)
                    {
                        st.SaveFolder = dlg.SelectedPath;
                        st.Save();
                    }
                }
            };
            menu.Items.Add(folder);

            if (Util.IsPackaged)
            {
                // Paketli sürümde başlangıç ayarı kendi anahtarımız yerine
                // Windows'un başlangıç ayarlarından yapılır.
                ToolStripMenuItem settings = new ToolStripMenuItem(T.S("Windows açılınca başlat…"));
                settings.Click += delegate { Util.OpenStartupSettings(); };
                menu.Items.Add(settings);
            }
            else
            {
                // In unpackaged builds this checkbox mirrors the Run registry value.
                ToolStripMenuItem startup = new ToolStripMenuItem(T.S("Windows açılınca başlat"));
                startup.Checked = IsStartup();
                startup.CheckOnClick = true;
                startup.CheckedChanged += delegate
                {
                    // The comparison skips a registry write when the Opening handler sets Checked,
                    // which also raises CheckedChanged.
                    if (startup.Checked != IsStartup()) SetStartup(startup.Checked);
                };
                // Re-reads the registry each time the menu opens, since the value can change
                // outside the app.
                menu.Opening += delegate(object s, System.ComponentModel.CancelEventArgs e)
                {
                    startup.Checked = IsStartup();
                };
                menu.Items.Add(startup);
            }
            menu.Items.Add(new ToolStripSeparator());

            ToolStripMenuItem exit = new ToolStripMenuItem(T.S("Çıkış"));
            exit.Click += delegate { ExitApp(); };
            menu.Items.Add(exit);
            return menu;
        }

        /// <summary>
        /// Returns true only when the key exists and holds the value. Any exception counts as
        /// false.
        /// </summary>
        public static bool IsStartup()
        {
            try
            {
                using (RegistryKey k = Registry.CurrentUser.OpenSubKey(RunKey))
                    return k != null && k.GetValue("GarroNia") != null;
            }
            catch { return false; }
        }

        /// <summary>
        /// CreateSubKey opens or creates the key. The stored command quotes the current executable
        /// path and appends --autostart. DeleteValue with false does not throw for a missing value,
        /// and all errors are swallowed.
        /// </summary>
        public static void SetStartup(bool on)
        {
            try
            {
                using (RegistryKey k = Registry.CurrentUser.CreateSubKey(RunKey))
                {
                    if (on) k.SetValue("GarroNia", "\"" + Application.ExecutablePath + "\" --autostart");
                    else k.DeleteValue("GarroNia", false);
                }
            }
            catch { }
        }

        // Bağlam menüsü kapanmadan yakalanmasın; yoksa menü görüntüye girer.
        private void Delayed(bool full)
        {
            // This WinForms Timer ticks on the UI thread. It acts as a one-shot timer by stopping
            // and disposing itself on the first tick.
            Timer t = new Timer();
            t.Interval = 250;
            t.Tick += delegate { t.Stop(); t.Dispose(); Capture(full); };
            t.Start();
        }

        private void Capture(bool full)
        {
            // While an overlay is open, it is brought to the front and no new screenshot is taken.
            if (overlay != null && !overlay.IsDisposed)
            {
                Util.ForceForeground(overlay.Handle);
                return;
            }

            Bitmap b;
            try { b = Util.CaptureVirtual(); }
            catch (Exception e)
            {
                tray.ShowBalloonTip(3000, "GarroNia", T.S("Ekran yakalanamadı: ") + e.Message, ToolTipIcon.Error);
                return;
            }

            // Full mode: b is used only inside this branch and disposed in finally on both success
            // and failure.
            if (full)
            {
                // "Tam ekranı kaydet" (Shift+PrtScn) — arayüz yok, kendi klasörüne
                // kaydedilir ve tam ekran görüntüsü olarak panoya da kopyalanır.
                try
                {
                    Directory.CreateDirectory(st.SaveFolder);
                    string path = Path.Combine(st.SaveFolder, Util.NewFileName(".png"));
                    // The watermark is drawn on the To24 copy, so b itself is never altered.
                    using (Bitmap toSave = Util.To24(b))
                    {
                        if (st.Watermark) Util.DrawWatermark(toSave);
                        toSave.Save(path, System.Drawing.Imaging.ImageFormat.Png);
                        // The clipboard receives its own Bitmap copy, because toSave is disposed
                        // at the end of the using block. A clipboard failure does not stop the
                        // success balloon.
                        try { Clipboard.SetImage(new Bitmap(toSave)); } catch { } // Mono keeps the image itself until it is pasted
                    }
                    lastPath = path;
                    tray.ShowBalloonTip(3000, T.S("Tam ekran kaydedildi"), path + T.S("\n(Panoya da kopyalandı — göstermek için tıklayın)"), ToolTipIcon.Info);
                }
                catch (Exception e)
                {
                    tray.ShowBalloonTip(3000, "GarroNia", T.S("Kaydedilemedi: ") + e.Message, ToolTipIcon.Error);
                }
                finally { b.Dispose(); }
                return;
            }

            // b is not disposed here; it goes to the overlay.
            overlay = new OverlayForm(b, st);
            overlay.Notify = delegate(string title, string text)
            {
                // Only notifications titled with the translated "Kaydedildi" carry a file path as
                // text. All others clear lastPath, so clicking their balloon does nothing.
                if (title == T.S("Kaydedildi")) lastPath = text; else lastPath = null;
                tray.ShowBalloonTip(2500, title, text, ToolTipIcon.Info);
            };
            // Clearing the field lets the next Capture open a new overlay. Saving st keeps the
            // settings object the overlay was given.
            overlay.FormClosed += delegate
            {
                overlay = null;
                st.Save();
            };
            overlay.Show();
        }

        /// <summary>
        /// The hook is disposed first so no capture starts during shutdown. The icon is hidden
        /// before disposal so it leaves the tray, and ExitThread ends the message loop.
        /// </summary>
        private void ExitApp()
        {
            hook.Dispose();
            if (overlay != null && !overlay.IsDisposed) overlay.Close();
            st.Save();
            tray.Visible = false;
            tray.Dispose();
            ExitThread();
        }
    }
}

/*
 * Checks the rules underneath the tray and the picker, all in one process. T picks a translation
 * or falls back; Settings writes and reads its text file under a foreign culture and with bad
 * lines; Util maps an extension to an image format and names new files; Ocr.Run reports errors
 * when PowerShell is missing or stalls. Each test that changes shared state (T's language, the
 * thread culture, the working directory or the settings file) restores it in finally, so later
 * tests start clean.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

namespace GarroNia
{
    // The rules the tray and the picker rest on: translation, settings file, formats, OCR errors, picker limits.
    public class RuleTests
    {
        [Fact]
        public void TranslationFallsBackByLanguage()
        {
            // T holds one language for the whole process, so the finally resets it to English for
            // the other tests.
            try
            {
                // Under "tr" the key comes back unchanged. Under "de" a known key is translated,
                // and an unknown text is returned as given.
                T.Set("tr"); Assert.Equal("Kaydet", T.S("Kaydet"));
                T.Set("de"); Assert.Equal("Speichern", T.S("Kaydet"));
                Assert.Equal("Unbekannt bleibt", T.S("Unbekannt bleibt"));
                // A code with no table, such as "xx", falls back to the English text and is
                // left-to-right. "ar" switches Rtl on.
                T.Set("xx"); Assert.Equal("Save", T.S("Kaydet")); Assert.False(T.Rtl);
                T.Set("ar"); Assert.True(T.Rtl);
                // An empty code leaves Lang at "en".
                T.Set(""); Assert.Equal("en", T.Lang);
            }
            finally { T.Set("en"); }
        }

        [Fact]
        public void SettingsRoundTripAndGarbledFileGivesDefaults()
        {
            // Settings reads and writes this path. The finally deletes it so other tests get
            // defaults.
            string file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "GarroNia", "ayarlar.txt");
            var old = System.Threading.Thread.CurrentThread.CurrentCulture;
            try
            {
                // Under de-DE the decimal separator is a comma, so the 7.5 round trip holds only
                // if Save and Load use the same number format whatever the thread culture is.
                System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
                Settings s = new Settings { UiLang = "fr", WMarker = 7.5f, ColorArgb = Color.Blue.ToArgb(), AutoOcr = false, SaveFolder = "/tmp/x y" };
                s.Save();
                Settings r = Settings.Load();
                Assert.Equal("fr", r.UiLang); Assert.Equal(7.5f, r.WMarker); Assert.Equal(Color.Blue.ToArgb(), r.ColorArgb);
                Assert.False(r.AutoOcr); Assert.Equal("/tmp/x y", r.SaveFolder);

                // The garbled file has a non-numeric value, a line with no '=', a line with an
                // empty key, an unknown key and a last line with no newline. Load keeps the
                // defaults for the bad entries (WPen 4, FontPx 22, UiLang "en") and still reads
                // WLine=9.
                File.WriteAllText(file, "WPen=dört\nFontPx\n=3\nBilinmeyen=1\nWLine=9", Encoding.UTF8);
                r = Settings.Load();
                Assert.Equal(4f, r.WPen); Assert.Equal(22f, r.FontPx); Assert.Equal(9f, r.WLine); Assert.Equal("en", r.UiLang);
                // With no file at all, Load gives the defaults: AutoOcr and ArrowText on,
                // Watermark off, colour (235, 40, 40).
                File.Delete(file);
                r = Settings.Load();
                Assert.True(r.AutoOcr && r.ArrowText && !r.Watermark);
                Assert.Equal(Color.FromArgb(235, 40, 40).ToArgb(), r.ColorArgb);
            }
            finally { System.Threading.Thread.CurrentThread.CurrentCulture = old; File.Delete(file); }
        }

        [Fact]
        public void FormatFollowsExtensionInAnyCase()
        {
            Assert.Equal(ImageFormat.Jpeg, Util.FormatFor("a.JPG"));
            Assert.Equal(ImageFormat.Jpeg, Util.FormatFor("a.jpeg"));
            Assert.Equal(ImageFormat.Bmp, Util.FormatFor("/x/b.Bmp"));
            Assert.Equal(ImageFormat.Png, Util.FormatFor("c.gif"));
            Assert.Matches(@"^GarroNia_\d{4}-\d\d-\d\d_\d\d-\d\d-\d\d\.png$", Util.NewFileName(".png"));
        }

        [Fact]
        public void OcrWithoutPowerShellSaysWindowsIsNeededAndAStalledOneTimesOut()
        {
            string cwd = Environment.CurrentDirectory;
            try
            {
                // Ocr finds powershell.exe by a path relative to the working directory, so from
                // the temp folder none is found. Run then returns "" and an error that starts with
                // the Windows notice and a bracketed detail.
                Environment.CurrentDirectory = Path.GetTempPath();
                string err = null;
                using (Bitmap b = Ui.Screen())
                    Assert.Equal("", Ocr.Run(b, "en", out err));
                Assert.StartsWith("Could not read text (requires Windows 10/11).\r\n(", err);

                // A PowerShell that stalls with its output open is stopped after 30 s.
                string dir = Path.Combine(Path.GetTempPath(), "stalled"), ps = dir + "/WindowsPowerShell/v1.0/powershell.exe";
                Directory.CreateDirectory(Path.GetDirectoryName(ps));
                // The script sleeps for 60 s, longer than Ocr's 30 s limit, so only the timeout
                // can end the run.
                File.WriteAllText(ps, "#!/bin/sh\nexec sleep 60\n");
                Process.Start("chmod", "+x " + ps).WaitForExit();
                // On this platform a backslash is an ordinary filename character, so a second copy
                // under the backslash name covers a path built with either separator.
                File.Copy(ps, dir + "/WindowsPowerShell\\v1.0\\powershell.exe", true);
                Environment.CurrentDirectory = dir;
                using (Bitmap b = Ui.Screen())
                {
                    // Running on another task lets Wait(45000) bound the test. 45 s is above the
                    // 30 s timeout and below the script's 60 s sleep.
                    Task<string> run = Task.Run(() => Ocr.Run(b, "en", out err));
                    Assert.True(run.Wait(45000));
                    Assert.Equal("", run.Result);
                }
                Assert.StartsWith("Text recognition timed out.\r\n(", err);
            }
            finally { Environment.CurrentDirectory = cwd; }
        }
    }
}

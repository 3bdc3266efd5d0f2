/*
 * Keeps user preferences as public fields and persists them by reflection. Save writes every
 * public field as one Name=value line in invariant culture. Load reads the lines back, matches
 * each name to a field and converts the value to that field's type. Adding a public field is thus
 * enough to have it stored. A renamed field starts from its default, because its old line no
 * longer matches.
 */
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;

namespace GarroNia
{
    // Kalıcı ayarlar: ApplicationData\GarroNia\ayarlar.txt, her alan bir "Ad=değer" satırı.
    internal class Settings
    {
        public string UiLang = "en";
        public string OcrLang = "";     // boş = Windows varsayılanı
        public string SaveFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyPictures), Program.AppName);
        public bool AutoOcr = true, ArrowText = true, Watermark = false, OcrPinned = false;
        /// <summary>
        /// The colour is packed into one ARGB int, so it is stored and read back as a plain number.
        /// </summary>
        public int ColorArgb = System.Drawing.Color.FromArgb(235, 40, 40).ToArgb();
        public int ShapeKind = 0, OcrX = 0, OcrY = 0;
        public float WPen = 4, WLine = 4, WArrow = 4, WShape = 4, WMarker = 14, WEraser = 16, FontPx = 22;

        private static string FilePath
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Program.AppName, "ayarlar.txt"); }
        }

        public static Settings Load()
        {
            Settings s = new Settings();
            string[] lines;
            // A missing or unreadable file leaves every default in place.
            try { lines = File.ReadAllLines(FilePath, Encoding.UTF8); }
            catch { return s; }
            foreach (string line in lines)
            {
                int eq = line.IndexOf('=');
                // Skips lines with no '=' or with an empty name. Only the first '=' splits, so a
                // value may itself contain '='.
                if (eq <= 0) continue;
                FieldInfo f = typeof(Settings).GetField(line.Substring(0, eq));
                if (f == null) continue;
                // A value that does not parse keeps that field's default.
                try { f.SetValue(s, Convert.ChangeType(line.Substring(eq + 1), f.FieldType, CultureInfo.InvariantCulture)); }
                catch { }
            }
            return s;
        }

        public void Save()
        {
            StringBuilder sb = new StringBuilder();
            foreach (FieldInfo f in typeof(Settings).GetFields())
                sb.Append(f.Name).Append('=').Append(Convert.ToString(f.GetValue(this), CultureInfo.InvariantCulture)).Append("\r\n");
            try
            {
                // Creates the folder on the first save. Any failure is swallowed, so the settings
                // are simply not kept.
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                File.WriteAllText(FilePath, sb.ToString(), Encoding.UTF8);
            }
            catch { }
        }
    }
}

/*
 * Reads text from a bitmap with the Windows OCR engine, returning recognised lines joined by CRLF
 * and an error message through an out parameter. Run tries RunNative first, which reaches the
 * WinRT OCR, imaging and globalization types through reflection and turns their async operations
 * into Tasks with a cached AsTask method. If that fails it falls back to RunPowerShell, which
 * saves the image to a temporary PNG and pipes a script performing the same steps into
 * powershell.exe. Both paths prefer the requested language when the engine supports it, otherwise
 * the user profile languages, and report a missing engine with the same message. Waits are bounded
 * at 30 seconds per operation or per process run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace GarroNia
{
    // Windows 10/11'in yerleşik OCR motoru ile görüntüden metin okuma.
    // Önce doğrudan WinRT API (WindowsRuntimeSystemExtensions.AsTask ile),
    // olmazsa powershell.exe + PowerShell 5.1 yedek yol.
    internal static class Ocr
    {
        /// <summary>
        /// Cached on the first native call: the bridge assembly, the single-argument AsTask over
        /// IAsyncOperation`1, and AsRandomAccessStream(Stream).
        /// </summary>
        private static Assembly wrt;
        private static MethodInfo asTask, asRas;

        /// <summary>
        /// Sent to PowerShell on standard input. It reads the image path and language from
        /// GARRONIA_IMG and GARRONIA_LANG, so no argument quoting is needed. It writes one OCR line per
        /// output line in UTF-8, or prints ##NOENGINE## and exits with code 2.
        /// </summary>
        private const string Script = @"$ErrorActionPreference = 'Stop'
[Console]::OutputEncoding = [System.Text.Encoding]::UTF8
$Path = $env:GARRONIA_IMG; $Lang = $env:GARRONIA_LANG
Add-Type -AssemblyName System.Runtime.WindowsRuntime
$null = [Windows.Storage.StorageFile, Windows.Storage, ContentType = WindowsRuntime]
$null = [Windows.Media.Ocr.OcrEngine, Windows.Foundation, ContentType = WindowsRuntime]
$null = [Windows.Graphics.Imaging.BitmapDecoder, Windows.Foundation, ContentType = WindowsRuntime]
$null = [Windows.Globalization.Language, Windows.Foundation, ContentType = WindowsRuntime]
$asTask = ([System.WindowsRuntimeSystemExtensions].GetMethods() | Where-Object { $_.Name -eq 'AsTask' -and $_.GetParameters().Count -eq 1 -and $_.GetParameters()[0].ParameterType.Name -eq 'IAsyncOperation`1' })[0]
function Await($op, [Type]$t) { $task = $asTask.MakeGenericMethod($t).Invoke($null, @($op)); $null = $task.Wait(-1); $task.Result }
$file = Await ([Windows.Storage.StorageFile]::GetFileFromPathAsync($Path)) ([Windows.Storage.StorageFile])
$stream = Await ($file.OpenAsync([Windows.Storage.FileAccessMode]::Read)) ([Windows.Storage.Streams.IRandomAccessStream])
$dec = Await ([Windows.Graphics.Imaging.BitmapDecoder]::CreateAsync($stream)) ([Windows.Graphics.Imaging.BitmapDecoder])
$bmp = Await ($dec.GetSoftwareBitmapAsync()) ([Windows.Graphics.Imaging.SoftwareBitmap])
$engine = $null
if ($Lang) { try { $l = New-Object Windows.Globalization.Language $Lang; if ([Windows.Media.Ocr.OcrEngine]::IsLanguageSupported($l)) { $engine = [Windows.Media.Ocr.OcrEngine]::TryCreateFromLanguage($l) } } catch { } }
if (-not $engine) { $engine = [Windows.Media.Ocr.OcrEngine]::TryCreateFromUserProfileLanguages() }
if (-not $engine) { Write-Output '##NOENGINE##'; exit 2 }
$res = Await ($engine.RecognizeAsync($bmp)) ([Windows.Media.Ocr.OcrResult])
$stream.Dispose()
foreach ($line in $res.Lines) { Write-Output $line.Text }
";

        /// <summary>
        /// Both paths return this property as the error, and Run recognises it by comparing string
        /// contents.
        /// </summary>
        private static string NoEngineMsg
        {
            get
            {
                return T.S("Windows'ta OCR dil paketi bulunamadı.\r\nAyarlar > Saat ve dil > Dil ve bölge > Türkçe > Dil seçenekleri bölümünden 'Optik karakter tanıma' paketini yükleyin.");
            }
        }

        // Önce doğrudan WinRT API (WindowsRuntimeSystemExtensions.AsTask ile),
        // olmazsa PowerShell yoluna geri dön.
        public static string Run(Bitmap bmp, string lang, out string error)
        {
            // A native success returns at once, and so does a missing OCR engine, which is
            // reported without trying PowerShell; any other native error, or the base message of a
            // thrown exception (a faulted Task wraps its cause in an AggregateException), is kept
            // in first.
            string first;
            try
            {
                string text = RunNative(bmp, lang, out error);
                if (error == null || error == NoEngineMsg) return text;
                first = error;
            }
            catch (Exception e)
            {
                first = e.GetBaseException().Message;
            }
            // The PowerShell result is returned in any case; if it fails too, its error is
            // followed by the native error in parentheses.
            string second = RunPowerShell(bmp, lang, out error);
            if (error != null) error = error + "\r\n(" + first + ")";
            return second;
        }

        private static Type WinRT(string name)
        {
            // Passing true makes a missing WinRT type throw, which Run catches and answers with
            // the PowerShell path.
            return Type.GetType(name + ", ContentType=WindowsRuntime", true);
        }

        private static object Await(object op, Type result)
        {
            // The closed generic AsTask turns the WinRT operation into a Task of the result type;
            // the wait is bounded at 30 seconds, a faulted operation makes Wait throw, and Result
            // is read through reflection because the task type is known only at run time.
            Task task = (Task)asTask.MakeGenericMethod(result).Invoke(null, new object[] { op });
            if (!task.Wait(30000))
                throw new TimeoutException(T.S("Metin okuma zaman aşımına uğradı."));
            return task.GetType().GetProperty("Result").GetValue(task, null);
        }

        private static string RunNative(Bitmap bmp, string lang, out string error)
        {
            error = null;
            // Runs while wrt is unset: loads the bridge by its full name and scans for the AsTask
            // overload that takes a single IAsyncOperation`1.
            if (wrt == null)
            {
                wrt = Assembly.Load("System.Runtime.WindowsRuntime, Version=4.0.0.0, "
                    + "Culture=neutral, PublicKeyToken=b77a5c561934e089");
                foreach (MethodInfo m in wrt.GetType("System.WindowsRuntimeSystemExtensions", true).GetMethods())
                {
                    ParameterInfo[] ps = m.GetParameters();
                    if (m.Name == "AsTask" && ps.Length == 1 && ps[0].ParameterType.Name == "IAsyncOperation`1")
                    {
                        asTask = m;
                        break;
                    }
                }
                asRas = wrt.GetType("System.IO.WindowsRuntimeStreamExtensions", true)
                    .GetMethod("AsRandomAccessStream", new Type[] { typeof(Stream) });
                if (asTask == null || asRas == null)
                    throw new NotSupportedException("WinRT köprüsü bulunamadı.");
            }

            Type engineType = WinRT("Windows.Media.Ocr.OcrEngine, Windows.Foundation");
            Type langType = WinRT("Windows.Globalization.Language, Windows.Foundation");
            Type decType = WinRT("Windows.Graphics.Imaging.BitmapDecoder, Windows.Foundation");
            Type bmpType = WinRT("Windows.Graphics.Imaging.SoftwareBitmap, Windows.Foundation");
            Type resType = WinRT("Windows.Media.Ocr.OcrResult, Windows.Foundation");

            // Dil seçimi: belirli dil (destekleniyorsa), yoksa profil dilleri.
            object engine = null;
            // An unsupported or invalid language tag, including one whose constructor throws,
            // leaves engine null, so the user profile languages are tried next.
            if (!string.IsNullOrEmpty(lang))
            {
                try
                {
                    object l = Activator.CreateInstance(langType, lang);
                    if ((bool)engineType.GetMethod("IsLanguageSupported").Invoke(null, new object[] { l }))
                        engine = engineType.GetMethod("TryCreateFromLanguage").Invoke(null, new object[] { l });
                }
                catch { }
            }
            if (engine == null)
                engine = engineType.GetMethod("TryCreateFromUserProfileLanguages").Invoke(null, null);
            // With no engine at all the call ends with NoEngineMsg and empty text.
            if (engine == null)
            {
                error = NoEngineMsg;
                return string.Empty;
            }

            // Motorun üst sınırını aşan görüntüyü küçült.
            Bitmap src = bmp;
            try
            {
                // If the engine reports a positive limit and either side exceeds it, the image is
                // scaled to fit with its aspect ratio kept; a limit of 4000 and an 8000 by 2000
                // image give s 0.5 and 4000 by 1000. Any failure here keeps the original bitmap.
                object maxDim = engineType.GetProperty("MaxImageDimension").GetValue(null, null);
                uint max = maxDim is uint ? (uint)maxDim : 0;
                if (max > 0 && (bmp.Width > max || bmp.Height > max))
                {
                    float s = Math.Min((float)max / bmp.Width, (float)max / bmp.Height);
                    src = new Bitmap(bmp, Math.Max(1, (int)(bmp.Width * s)), Math.Max(1, (int)(bmp.Height * s)));
                }
            }
            catch { }

            using (MemoryStream ms = new MemoryStream())
            {
                // The image is encoded as PNG in memory; only a scaled copy is disposed, never the
                // caller's bitmap, and the position is rewound so the decoder reads from the
                // start.
                src.Save(ms, ImageFormat.Png);
                if (src != bmp) src.Dispose();
                ms.Position = 0;
                object ras = asRas.Invoke(null, new object[] { ms });
                MethodInfo createAsync = null;
                // Takes the first public static CreateAsync with one parameter, the overload that
                // accepts just the stream.
                foreach (MethodInfo m in decType.GetMethods(BindingFlags.Public | BindingFlags.Static))
                {
                    if (m.Name == "CreateAsync" && m.GetParameters().Length == 1)
                    {
                        createAsync = m;
                        break;
                    }
                }
                // Await returns the operation's result, the decoder itself.
                object decoder = Await(createAsync.Invoke(null, new object[] { ras }), decType);
                object bitmap = Await(Find(decoder, decType, "GetSoftwareBitmapAsync").Invoke(decoder, null), bmpType);
                try
                {
                    // Find looks the method up on the runtime object first and then on the
                    // declared WinRT type.
                    object resTask = Find(engine, engineType, "RecognizeAsync").Invoke(engine, new object[] { bitmap });
                    object result = Await(resTask, resType);
                    IEnumerable lines = (IEnumerable)result.GetType().GetProperty("Lines").GetValue(result, null);
                    StringBuilder sb = new StringBuilder();
                    // Lines are joined with CRLF and no trailing break; an image without text
                    // gives an empty string.
                    foreach (object line in lines)
                    {
                        string t = (string)line.GetType().GetProperty("Text").GetValue(line, null);
                        if (sb.Length > 0) sb.Append("\r\n");
                        sb.Append(t);
                    }
                    return sb.ToString();
                }
                finally
                {
                    // The SoftwareBitmap is disposed even when recognition fails, and an error
                    // while disposing is ignored.
                    IDisposable d = bitmap as IDisposable;
                    if (d != null) try { d.Dispose(); } catch { }
                }
            }
        }

        private static MethodInfo Find(object obj, Type declared, string name)
        {
            // RecognizeAsync is matched with one parameter and every other name with none; the
            // first match wins.
            foreach (Type t in new Type[] { obj.GetType(), declared })
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Public | BindingFlags.Instance))
                    if (m.Name == name && m.GetParameters().Length == (name == "RecognizeAsync" ? 1 : 0))
                        return m;
            throw new MissingMethodException(declared.Name, name);
        }

        private static string RunPowerShell(Bitmap bmp, string lang, out string error)
        {
            error = null;
            string tmp = null;
            try
            {
                // Each call writes its own uniquely named PNG under a GarroNia temp folder, which
                // finally removes whether or not the run succeeds.
                string dir = Path.Combine(Path.GetTempPath(), "GarroNia");
                Directory.CreateDirectory(dir);
                tmp = Path.Combine(dir, "ocr_" + Guid.NewGuid().ToString("N") + ".png");
                bmp.Save(tmp, ImageFormat.Png);

                string psPath = Path.Combine(Environment.SystemDirectory,
                    "WindowsPowerShell\\v1.0\\powershell.exe");
                // Without Windows PowerShell in the system directory the fallback cannot run, so
                // the same message used for a failed script is reported.
                if (!File.Exists(psPath))
                {
                    error = T.S("Metin okunamadı (Windows 10/11 gerekir).");
                    return string.Empty;
                }

                // With -Command - PowerShell reads the script from standard input, which is closed
                // right after writing to end the input.
                ProcessStartInfo psi = new ProcessStartInfo(psPath,
                    "-NoProfile -NonInteractive -Command -");
                psi.UseShellExecute = false;
                psi.CreateNoWindow = true;
                psi.RedirectStandardInput = true;
                psi.RedirectStandardOutput = true;
                psi.RedirectStandardError = true;
                psi.StandardOutputEncoding = Encoding.UTF8;
                psi.StandardErrorEncoding = Encoding.UTF8;
                psi.EnvironmentVariables["GARRONIA_IMG"] = tmp;
                // A null language becomes empty, which the script treats as no specific language.
                psi.EnvironmentVariables["GARRONIA_LANG"] = lang ?? string.Empty;

                StringBuilder err = new StringBuilder();
                using (Process p = new Process())
                {
                    p.StartInfo = psi;
                    // Both pipes are read asynchronously, so neither can fill and block the other,
                    // and the 30-second wait below covers the whole run. The error handler runs on
                    // another thread, hence the lock.
                    p.ErrorDataReceived += delegate(object s, DataReceivedEventArgs e)
                    {
                        if (e.Data != null) lock (err) { err.AppendLine(e.Data); }
                    };
                    p.Start();
                    p.BeginErrorReadLine();
                    p.StandardInput.Write(Script);
                    p.StandardInput.Close();
                    // Standard output is read to the end on a task started before the wait, so a
                    // large result cannot stall the process.
                    Task<string> read = p.StandardOutput.ReadToEndAsync();
                    // On timeout the process is killed and any partial output is discarded.
                    if (!p.WaitForExit(30000))
                    {
                        try { p.Kill(); } catch { }
                        error = T.S("Metin okuma zaman aşımına uğradı.");
                        return string.Empty;
                    }
                    // The wait without a limit also waits until standard error has been read to
                    // the end.
                    p.WaitForExit();
                    string output = read.Result;
                    // The script's marker for a missing engine maps to NoEngineMsg, matching the
                    // native path.
                    if (output.Contains("##NOENGINE##"))
                    {
                        error = NoEngineMsg;
                        return string.Empty;
                    }
                    // Only a non-zero exit with no output counts as a failure; then the first line
                    // of standard error is appended to the message.
                    if (p.ExitCode != 0 && output.Trim().Length == 0)
                    {
                        string detail;
                        lock (err) { detail = err.ToString().Trim(); }
                        int nl = detail.IndexOf('\n');
                        if (nl > 0) detail = detail.Substring(0, nl);
                        error = T.S("Metin okunamadı (Windows 10/11 gerekir).\r\n") + detail;
                        return string.Empty;
                    }
                    // Line breaks are normalised and blank lines and spaces at both ends removed:
                    // "a\r\nb\r\n" becomes "a\r\nb".
                    return output.Replace("\r\n", "\n").Trim('\n', ' ').Replace("\n", "\r\n");
                }
            }
            catch (Exception ex)
            {
                // Failures such as saving the image or starting the process end up here, prefixed
                // with their message.
                error = T.S("Metin okunamadı: ") + ex.Message;
                return string.Empty;
            }
            finally
            {
                if (tmp != null) { try { File.Delete(tmp); } catch { } }
            }
        }
    }
}

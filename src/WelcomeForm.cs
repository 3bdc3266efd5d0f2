/*
 * Builds the welcome window entirely in code and rebuilds its texts and layout on every T.Changed.
 * The constructor creates the controls once. It chooses between a startup checkbox when unpackaged
 * and a link to the system startup-apps page when packaged. It then runs ApplyTexts and subscribes
 * it. ApplyTexts fills every text and stacks the controls top to bottom, sizing the window to fit.
 * The subscription is removed when the form closes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace GarroNia
{
    // Karşılama penceresi: hazır / güncellendi / zaten açık, PrtScn durumu, kısa kullanım,
    // Windows'la başlatma ve dil seçimi.
    internal class WelcomeForm : Form
    {
        /// <summary>Set by the tray, so that a choice here is also saved; else T.Set alone.</summary>
        public static Action<string> LanguageChosen;

        /// <summary>
        /// These are fixed at construction. They choose which headline, status and Print Screen
        /// message ApplyTexts shows each time it runs.
        /// </summary>
        private readonly bool alreadyRunning, hookOk, updated;
        private readonly float S;
        private readonly Label head, status, hookText, bullets;
        private readonly CheckBox startup;
        private readonly LinkLabel startupLink;
        private readonly ComboBox lang;
        private readonly FlatBtn ok, tryBtn;

        public WelcomeForm(bool alreadyRunning, bool hookOk, Action tryNow, bool updated = false)
        {
            this.alreadyRunning = alreadyRunning; this.hookOk = hookOk; this.updated = updated;
            using (Graphics sc = Graphics.FromHwnd(IntPtr.Zero))
                S = Math.Max(1f, sc.DpiX / 96f);

            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = MinimizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            BackColor = FlatBtn.Bg; ForeColor = Color.White;
            Icon = Util.MakeIcon();
            // The status, hookText and bullets labels created next reuse this Font, so it must be
            // set first.
            Font = new Font("Segoe UI", Px(13), FontStyle.Regular, GraphicsUnit.Pixel);

            head = AddLabel(new Font("Segoe UI", Px(22), FontStyle.Bold, GraphicsUnit.Pixel), Color.White);
            status = AddLabel(Font, Util.Orange);
            // When the hook failed, its message is orange so the fallback instruction stands out.
            hookText = AddLabel(Font, hookOk ? Color.White : Util.Orange);
            bullets = AddLabel(Font, IconBtn.LabelColor);

            // Exactly one of startup and startupLink is ever created. ApplyTexts and the layout
            // loop depend on the other one being null.
            if (Util.IsPackaged)
            {
                startupLink = new LinkLabel { AutoSize = true, LinkColor = Util.Orange, ActiveLinkColor = Util.OrangeHover };
                startupLink.LinkClicked += delegate { Util.OpenStartupSettings(); };
                Controls.Add(startupLink);
            }
            else
            {
                // The current state is read once. Each toggle immediately calls SetStartup with
                // the new value.
                startup = new CheckBox { AutoSize = true, Checked = TrayContext.IsStartup() };
                startup.CheckedChanged += delegate { TrayContext.SetStartup(startup.Checked); };
                Controls.Add(startup);
            }

            lang = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = Px(160) };
            // Each T.Langs entry holds the code at [0] and the shown name at [1]. Item i matches
            // entry i, which the handler relies on.
            foreach (string[] lp in T.Langs) lang.Items.Add(lp[1]);
            lang.SelectedIndexChanged += delegate
            {
                string code = T.Langs[lang.SelectedIndex][0];
                // ApplyTexts sets SelectedIndex, which fires this handler again. Returning when
                // the code is already current stops a set, change and reapply loop.
                if (code == T.Lang) return;
                if (LanguageChosen != null) LanguageChosen(code); else T.Set(code);
            };
            Controls.Add(lang);

            ok = new FlatBtn { Height = Px(34), Width = Px(110), BackColor = Color.FromArgb(30, 60, 105) };
            ok.Click += delegate { Close(); };
            Controls.Add(ok);
            // Enter closes the window through the OK button.
            AcceptButton = ok;
            if (tryNow != null)
            {
                tryBtn = new FlatBtn { Height = Px(34), Width = Px(130), BackColor = Util.Orange };
                tryBtn.FlatAppearance.MouseOverBackColor = Util.OrangeHover;
                // The window is told to close before tryNow runs.
                tryBtn.Click += delegate { Close(); tryNow(); };
                Controls.Add(tryBtn);
            }

            // ApplyTexts touches every control, so it may only run once all of them exist.
            T.Changed += ApplyTexts;
            ApplyTexts();
        }

        private int Px(float v) { return (int)Math.Round(v * S); }

        private Label AddLabel(Font f, Color c)
        {
            Label l = new Label { Font = f, ForeColor = c };
            Controls.Add(l);
            return l;
        }

        /// <summary>Every text is read again in the current language, then the window is laid out.</summary>
        private void ApplyTexts()
        {
            string ver = Installer.Mine.ToString();
            string shortText = alreadyRunning ? T.S("Zaten açık") : updated ? T.S("Güncellendi: sürüm ") + ver : T.S("Hazır!");
            Text = Program.AppName + " — " + shortText;
            status.Text = shortText;
            head.Text = alreadyRunning ? T.S("GarroNia zaten açık")
                : updated ? T.S("GarroNia güncellendi (") + ver + ")" : T.S("GarroNia hazır!");
            hookText.Text = hookOk
                ? T.S("Artık kullanabilirsin. Ekran görüntüsü almak için klavyendeki Print Screen (PrtScn) tuşuna bas.")
                : T.S("Print Screen tuşu dinlenemedi. Sağ alttaki GarroNia simgesine tıklayarak ekran görüntüsü alabilirsin.");
            bullets.Text = T.S("•  Alanı fareyle seç, bir yeri okla göster, yazını yaz\n") + T.S("•  Seçtiğin alandaki metin otomatik okunur\n")
                + T.S("•  Shift+PrtScn: tam ekranı kaydeder\n") + T.S("•  GarroNia sağ alttaki simge tepsisinde çalışır");
            if (startup != null) startup.Text = T.S("Windows açılınca otomatik başlat");
            if (startupLink != null) startupLink.Text = T.S("Windows açılınca başlatmak için: Başlangıç uygulamaları ayarı");
            ok.Text = T.S("Tamam");
            if (tryBtn != null) tryBtn.Text = T.S("Şimdi dene");
            // Selecting the current language here fires the handler, which returns early because
            // the code already matches.
            for (int i = 0; i < T.Langs.Length; i++) if (T.Langs[i][0] == T.Lang) lang.SelectedIndex = i;
            RightToLeft = T.Rtl ? RightToLeft.Yes : RightToLeft.No;
            RightToLeftLayout = T.Rtl;

            int pad = Px(24), y = pad;
            // Whichever of the checkbox or link exists takes its place in the stack.
            foreach (Control c in new Control[] { head, status, hookText, bullets, (Control)startup ?? startupLink, lang })
            {
                c.Location = new Point(pad, y);
                // Labels wrap at the window's text width and take the height their text needs.
                if (c is Label && !(c is LinkLabel))
                    c.Size = TextRenderer.MeasureText(c.Text, c.Font, new Size(Px(460), 0), TextFormatFlags.WordBreak);
                // The gap is 12 after the heading and the bullet list and 8 elsewhere. At S = 1
                // the heading sits at y 24.
                y += c.Height + Px(c == head || c == bullets ? 12 : 8);
            }
            // At S = 1, w is 460 + 48 = 508. OK is right-aligned at x = 508 − 24 − 110 = 374, and
            // "try now" sits at 374 − 10 − 130 = 234.
            int w = Px(460) + pad * 2, x = w - pad - ok.Width;
            ok.Location = new Point(x, y + Px(6));
            if (tryBtn != null) tryBtn.Location = new Point(x - Px(10) - tryBtn.Width, y + Px(6));
            // The window height ends one pad below the buttons, so it grows with longer wrapped
            // texts.
            ClientSize = new Size(w, ok.Bottom + pad);
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // Unsubscribes so that a later T.Changed no longer reaches this closed form's disposed
            // controls.
            T.Changed -= ApplyTexts;
            base.OnFormClosed(e);
        }
    }
}

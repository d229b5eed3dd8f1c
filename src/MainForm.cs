/*
 * Runs a borderless three-page window that takes a scan PIN, starts a scan and shows the result.
 * The PIN page checks the PIN text and the consent box, then `Start` launches `Work` on a
 * background thread. `Work` posts the PIN to `/api/scanner/start` and needs a `token` back. It
 * then runs a `Scanner`, whose step callbacks feed the scan page, and posts `sc.Report()` to
 * `/api/scanner/report`. The done page shows counts taken from the scanner's `Findings` and `Sys`.
 * Worker code reaches controls only through `Invoke`/`BeginInvoke`, and `pct` and the module label
 * arrays are the state shared between the callbacks and painting.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.IO;

namespace SelmeLia
{
    /// <summary>
    /// The form has no system border or caption, so it draws its own frame, title bar, drag
    /// handling and minimize/close buttons. Every other control lives on one of three stacked page
    /// panels.
    /// </summary>
    internal class MainForm : Form
    {
        // ===== Renkler =====
        static readonly Color Bg     = Color.FromArgb(7, 9, 14);
        static readonly Color Bg2    = Color.FromArgb(12, 16, 25);
        static readonly Color Card   = Color.FromArgb(16, 21, 33);
        static readonly Color Card2  = Color.FromArgb(22, 29, 44);
        static readonly Color Line   = Color.FromArgb(35, 46, 66);
        static readonly Color Txt    = Color.FromArgb(241, 245, 249);
        static readonly Color Soft   = Color.FromArgb(196, 206, 222);
        static readonly Color Mute   = Color.FromArgb(132, 145, 168);
        static readonly Color Acc    = Color.FromArgb(124, 192, 255);   // neon mavi
        static readonly Color AccDark= Color.FromArgb(37, 99, 235);     // gradient koyu
        static readonly Color Ok     = Color.FromArgb(52, 211, 120);    // yeşil
        static readonly Color Bad    = Color.FromArgb(239, 68, 68);     // kırmızı
        static readonly Color WarnC  = Color.FromArgb(245, 158, 11);    // turuncu

        /// <summary>
        /// All three pages sit at the same spot under the header. Only the one passed to `ShowPage`
        /// is visible at a time.
        /// </summary>
        Panel pagePin, pageScan, pageDone;
        TextBox pinBox;
        CheckBox agree;
        Button startBtn;
        Label pinErr, stepLbl, pctLbl, timerLbl, doneTitle, doneSub, doneStats;
        Panel bar;
        Panel modGrid;
        ListBox log;
        /// <summary>
        /// The last reported progress, 0–100. `UpdateStep` writes it on the UI thread and the bar's
        /// Paint handler reads it to size the filled part.
        /// </summary>
        int pct = 0;
        /// <summary>
        /// Both arrays are indexed by module position in `Scanner.ModuleNames`, the same index the
        /// scanner passes to `OnStep`.
        /// </summary>
        readonly Label[] modStatusLbls;
        readonly Panel[] modDots;
        System.Windows.Forms.Timer uiTimer;
        /// <summary>
        /// Stays null until the PIN is accepted. The timer tick checks for null and `IsRunning`
        /// before reading it.
        /// </summary>
        Stopwatch scanSw;
        /// <summary>
        /// Static, so the decoded logo is shared by every form instance and loaded at most once
        /// when the resource exists.
        /// </summary>
        static Image logoImg;

        public MainForm()
        {
            // Both arrays must be sized before `BuildScan` fills them. `BuildScan` runs later in
            // this constructor.
            modStatusLbls = new Label[Scanner.ModuleNames.Length];
            modDots = new Panel[Scanner.ModuleNames.Length];
            Text = "SelmeLia v" + Program.Version;
            FormBorderStyle = FormBorderStyle.None;
            ClientSize = new Size(860, 610);
            StartPosition = FormStartPosition.CenterScreen;
            BackColor = Bg; ForeColor = Txt;
            Font = new Font("Segoe UI", 9.5f);
            try { Icon = Icon.ExtractAssociatedIcon(Application.ExecutablePath); } catch { }
            DoubleBuffered = true;
            // With `FormBorderStyle.None` there is no frame, so a 1-pixel outline is painted at
            // the window edge.
            Paint += (s, e) => { using (Pen p = new Pen(Line, 1f)) e.Graphics.DrawRectangle(p, 0, 0, Width - 1, Height - 1); };

            // Custom title bar
            Panel head = new Panel { Dock = DockStyle.Top, Height = 82, BackColor = Bg2 };
            // Releasing mouse capture and sending message 0xA1 with 2 is the common Win32 way to
            // let Windows move a borderless window while the header is dragged.
            head.MouseDown += (s, e) => { if (e.Button == MouseButtons.Left) { Native.ReleaseCapture(); Native.SendMessage(Handle, 0xA1, 2, 0); } };
            head.Paint += (s, e) =>
            {
                Graphics g = e.Graphics;
                g.SmoothingMode = SmoothingMode.AntiAlias;
                g.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;
                // Logo
                Image li = Logo();
                // If the embedded logo is missing, `Logo()` returns null and the header is drawn
                // without it.
                if (li != null) g.DrawImage(li, new Rectangle(24, 21, 66, 38));
                using (Font f1 = new Font("Segoe UI Semibold", 15.5f)) using (SolidBrush b = new SolidBrush(Txt)) g.DrawString("SelmeLia", f1, b, 102, 17);
                using (Font f2 = new Font("Segoe UI", 9)) using (SolidBrush b = new SolidBrush(Mute)) g.DrawString("Gelişmiş Adli FiveM PC Kontrol Aracı · jalbetro.online · v" + Program.Version, f2, b, 104, 46);
                // sağ durum rozeti
                using (SolidBrush b = new SolidBrush(Color.FromArgb(20, 52, 211, 120))) g.FillRectangle(b, 608, 28, 134, 24);
                using (Pen p = new Pen(Color.FromArgb(75, 52, 211, 120))) g.DrawRectangle(p, 608, 28, 134, 24);
                using (Font f3 = new Font("Segoe UI Semibold", 8.5f)) using (SolidBrush b = new SolidBrush(Ok)) g.DrawString("●  14 ADLİ MODÜL", f3, b, 618, 33);
                using (Pen p = new Pen(Line)) g.DrawLine(p, 0, head.Height - 1, head.Width, head.Height - 1);
            };
            Controls.Add(head);
            // `Width` is already 860 here because the client size was set and there is no border.
            // The buttons land at x = 772 and x = 812, inside the header's right edge.
            var min = WinCtrlBtn("—", Width - 88, 22, false); min.Click += (s, e) => this.WindowState = FormWindowState.Minimized;
            head.Controls.Add(min);
            var cls = WinCtrlBtn("✕", Width - 48, 22, true); cls.Click += (s, e) => Close();
            head.Controls.Add(cls);

            // The pages are built before `ShowPage` so that all three fields are set. `BuildPin`
            // also hooks `Shown` to focus the PIN box.
            BuildPin(); BuildScan(); BuildDone();
            ShowPage(pagePin);
        }

        /// <summary>
        /// Builds a 34×34 flat header button. The close button (`danger`) gets a red hover
        /// background, the others a lighter card colour.
        /// </summary>
        Button WinCtrlBtn(string text, int x, int y, bool danger)
        {
            Button b = new Button { Text = text, Location = new Point(x, y), Size = new Size(34, 34), FlatStyle = FlatStyle.Flat, BackColor = Card, ForeColor = Soft, Font = new Font("Segoe UI", 10, FontStyle.Bold), Cursor = Cursors.Hand, TabStop = false };
            b.FlatAppearance.BorderColor = Line; b.FlatAppearance.BorderSize = 1;
            b.FlatAppearance.MouseOverBackColor = danger ? Color.FromArgb(140, 35, 35) : Card2;
            return b;
        }

        /// <summary>
        /// Reads `SelmeLia.logo.png` from the assembly's embedded resources on first use. Any
        /// failure is swallowed, so callers must handle a null result, and a failed load is tried
        /// again on the next call.
        /// </summary>
        static Image Logo()
        {
            if (logoImg != null) return logoImg;
            try
            {
                Stream s = Assembly.GetExecutingAssembly().GetManifestResourceStream("SelmeLia.logo.png");
                if (s != null) logoImg = Image.FromStream(s);
            }
            catch { }
            return logoImg;
        }

        /// <summary>
        /// Creates a hidden page placed 1 px in from the left and just below the 82-px header. The
        /// page is 858×527, so 82 + 527 = 609 leaves the bottom pixel of the 610-px client area for
        /// the outline.
        /// </summary>
        Panel Page()
        {
            Panel p = new Panel { Location = new Point(1, 82), Size = new Size(858, 527), BackColor = Bg, Visible = false };
            Controls.Add(p); return p;
        }
        /// <summary>
        /// The null check lets this run even if a page has not been built yet. Every non-null page
        /// is hidden except `p`.
        /// </summary>
        void ShowPage(Panel p) { foreach (Panel x in new[] { pagePin, pageScan, pageDone }) if (x != null) x.Visible = (x == p); }

        /// <summary>
        /// Adds a transparent label to `parent` and returns it, so callers can keep labels they
        /// update later, such as `pinErr` or `stepLbl`.
        /// </summary>
        Label L(Control parent, string text, int x, int y, int w, int h, float size, Color c, bool bold = false)
        {
            Label l = new Label { Text = text, Location = new Point(x, y), Size = new Size(w, h), ForeColor = c, BackColor = Color.Transparent, Font = new Font(bold ? "Segoe UI Semibold" : "Segoe UI", size) };
            parent.Controls.Add(l); return l;
        }
        // primary dolu (Acc), secondary koyu fill + ince sınır
        Button Btn(Control parent, string text, int x, int y, int w, int h, bool primary)
        {
            // A primary button is filled with the accent colour and dark text. A secondary one
            // uses the card colour with the thin line border.
            Button b = new Button
            {
                Text = text, Location = new Point(x, y), Size = new Size(w, h),
                FlatStyle = FlatStyle.Flat, Cursor = Cursors.Hand,
                BackColor = primary ? Acc : Card,
                ForeColor = primary ? Color.FromArgb(7, 10, 18) : Txt,
                Font = new Font("Segoe UI Semibold", 10.5f)
            };
            b.FlatAppearance.BorderColor = primary ? Acc : Line;
            b.FlatAppearance.BorderSize = 1;
            parent.Controls.Add(b); return b;
        }

        void BuildPin()
        {
            pagePin = Page();
            Panel pinCard = new Panel { Location = new Point(28, 24), Size = new Size(802, 134), BackColor = Card };
            pinCard.Paint += (s, e) => { using (Pen p = new Pen(Line)) e.Graphics.DrawRectangle(p, 0, 0, pinCard.Width - 1, pinCard.Height - 1); };
            pagePin.Controls.Add(pinCard);
            L(pinCard, "TEK KULLANIMLIK TARAMA PIN'İ", 20, 16, 400, 18, 8.5f, Acc, true);
            L(pinCard, "Yetkilinin sana verdiği PIN kodunu gir ve taramayı başlat.", 20, 36, 520, 22, 10f, Soft);
            // Prefilled with "ZWN-" and forced to upper case. `MaxLength` 20 caps what can be
            // typed before `Start` normalizes it.
            pinBox = new TextBox { Location = new Point(20, 68), Size = new Size(340, 40), Font = new Font("Consolas", 19f, FontStyle.Bold), BackColor = Bg2, ForeColor = Txt, BorderStyle = BorderStyle.FixedSingle, CharacterCasing = CharacterCasing.Upper, MaxLength = 20, Text = "ZWN-" };
            // form gösterildikten sonra alana odaklan
            Shown += (s, e) =>
            {
                pinBox.Focus();
                // Puts the caret after the prefilled prefix, so the user can type the digits
                // straight away.
                pinBox.SelectionStart = pinBox.Text.Length; pinBox.SelectionLength = 0;
            };
            pinCard.Controls.Add(pinBox);
            // Starts empty. `Start` and `Work` write validation or server errors here.
            pinErr = L(pinCard, "", 380, 74, 400, 36, 9.5f, Bad);

            Panel infoCard = new Panel { Location = new Point(28, 174), Size = new Size(802, 262), BackColor = Card };
            infoCard.Paint += (s, e) => { using (Pen p = new Pen(Line)) e.Graphics.DrawRectangle(p, 0, 0, infoCard.Width - 1, infoCard.Height - 1); };
            pagePin.Controls.Add(infoCard);
            L(infoCard, "BU DERİN TARAMA NELERİ KONTROL EDER?  (SALT OKUNUR — HİÇBİR DOSYA SİLİNMEZ)", 20, 16, 760, 20, 9f, Acc, true);
            L(infoCard,
              "• Çalışan programlar, gizli/arka plan pencereleri ve FiveM'e enjekte DLL'ler\n" +
              "• İmzasız EXE/DLL ikili (PE) derin imza analizi (adı değiştirilmiş hileleri yakalar)\n" +
              "• FiveM mods / plugins (RPF, ASI) ve son CitizenFX log kayıtları\n" +
              "• Windows Defender istisnaları, adli servis bütünlüğü (SysMain / DPS / PcaSvc / EventLog)\n" +
              "• Prefetch, BAM, PCA Deposu, UserAssist (ROT-13), MuiCache ve Son Açılanlar\n" +
              "• Geri Dönüşüm Kutusu ve NTFS USN Journal (Shift+Delete ile silinenler dahil)\n" +
              "• DNS önbelleği (hile sitesi bağlantıları), Hosts dosyası, USB bellek geçmişi ve kernel sürücüleri",
              20, 44, 762, 162, 9.5f, Txt);
            // Inset strip inside the info card holding the privacy note, with its own 1-px border.
            Panel priv = new Panel { Location = new Point(20, 212), Size = new Size(762, 36), BackColor = Bg2 };
            priv.Paint += (s, e) => { using (Pen p = new Pen(Line)) e.Graphics.DrawRectangle(p, 0, 0, priv.Width - 1, priv.Height - 1); };
            infoCard.Controls.Add(priv);
            L(priv, "Gizlilik: Kişisel belge, şifre, tarayıcı çerezi okunmaz. Windows kullanıcı adın yollarda <user> olarak gizlenir.", 12, 9, 740, 20, 8.8f, Mute);

            agree = new CheckBox { Text = "Yukarıdaki salt okunur PC taramasını okudum ve onaylıyorum", Location = new Point(28, 462), Size = new Size(520, 26), ForeColor = Txt, BackColor = Color.Transparent, Font = new Font("Segoe UI", 10f) };
            pagePin.Controls.Add(agree);
            startBtn = Btn(pagePin, "Derin Taramayı Başlat  →", 610, 452, 220, 44, true);
            startBtn.Click += (s, e) => Start();
            // Pressing Enter on the PIN page fires `startBtn`, which runs the same `Start` checks.
            AcceptButton = startBtn;
        }

        void BuildScan()
        {
            pageScan = Page();
            stepLbl = L(pageScan, "Sunucuya bağlanılıyor…", 28, 18, 560, 26, 12f, Txt, true);
            timerLbl = L(pageScan, "00:00", 620, 21, 90, 24, 11f, Mute, true);
            timerLbl.TextAlign = ContentAlignment.TopRight;
            pctLbl = L(pageScan, "0%", 720, 16, 110, 30, 15f, Acc, true);
            pctLbl.TextAlign = ContentAlignment.TopRight;

            bar = new Panel { Location = new Point(28, 52), Size = new Size(802, 10), BackColor = Card };
            bar.Paint += (s, e) =>
            {
                // The multiplication is integer and the division is double, then the result is
                // truncated. For example, 802 × 50 / 100.0 = 401 px, and at 0% nothing is filled.
                int w = (int)(bar.Width * pct / 100.0);
                if (w > 0) using (LinearGradientBrush b = new LinearGradientBrush(new Rectangle(0, 0, Math.Max(1, w), 10), AccDark, Acc, 0f))
                        e.Graphics.FillRectangle(b, 0, 0, w, 10);
            };
            pageScan.Controls.Add(bar);

            modGrid = new Panel { Location = new Point(28, 76), Size = new Size(440, 404), BackColor = Card };
            modGrid.Paint += (s, e) => { using (Pen p = new Pen(Line)) e.Graphics.DrawRectangle(p, 0, 0, modGrid.Width - 1, modGrid.Height - 1); };
            pageScan.Controls.Add(modGrid);
            for (int i = 0; i < Scanner.ModuleNames.Length; i++)
            {
                // Rows are 27 px apart starting at 10. For module 3, y = 91, the dot sits at 98
                // and both labels at 93.
                int y = 10 + i * 27;
                Panel dot = new Panel { Location = new Point(12, y + 7), Size = new Size(8, 8), BackColor = Line };
                modGrid.Controls.Add(dot); modDots[i] = dot;
                L(modGrid, Scanner.ModuleNames[i], 28, y + 2, 295, 20, 8.8f, Soft);
                // Each status label starts as "Bekliyor" until the first `UpdateStep` for its
                // index replaces it.
                Label st = L(modGrid, "Bekliyor", 324, y + 2, 106, 20, 8.2f, Mute, true);
                st.TextAlign = ContentAlignment.TopRight;
                modStatusLbls[i] = st;
            }

            Panel logBox = new Panel { Location = new Point(480, 76), Size = new Size(350, 404), BackColor = Card };
            logBox.Paint += (s, e) => { using (Pen p = new Pen(Line)) e.Graphics.DrawRectangle(p, 0, 0, logBox.Width - 1, logBox.Height - 1); };
            pageScan.Controls.Add(logBox);
            L(logBox, "CANLI TARAMA KAYDI", 12, 10, 200, 18, 8.2f, Acc, true);
            // `IntegralHeight = false` keeps the list at exactly 362 px instead of snapping to
            // whole item rows.
            log = new ListBox { Location = new Point(10, 32), Size = new Size(330, 362), BackColor = Bg2, ForeColor = Soft, BorderStyle = BorderStyle.None, Font = new Font("Consolas", 8.5f), IntegralHeight = false };
            logBox.Controls.Add(log);

            L(pageScan, "FiveM açık kalsın. Derin analiz tamamlandığında rapor otomatik olarak yetkili paneline iletilecektir.", 28, 492, 802, 22, 9f, Mute);

            // Ticks four times a second only while started, from the PIN's acceptance to the end
            // of the scan.
            uiTimer = new System.Windows.Forms.Timer { Interval = 250 };
            uiTimer.Tick += (s, e) =>
            {
                // Whole minutes, then the seconds part. An elapsed time of 125 s shows as "02:05",
                // and the minutes keep growing past 59 rather than wrapping.
                if (scanSw != null && scanSw.IsRunning)
                    timerLbl.Text = string.Format("{0:00}:{1:00}", (int)scanSw.Elapsed.TotalMinutes, scanSw.Elapsed.Seconds);
            };
        }

        void BuildDone()
        {
            pageDone = Page();
            Panel card = new Panel { Location = new Point(28, 30), Size = new Size(802, 390), BackColor = Card };
            card.Paint += (s, e) => { using (Pen p = new Pen(Line)) e.Graphics.DrawRectangle(p, 0, 0, card.Width - 1, card.Height - 1); };
            pageDone.Controls.Add(card);
            // These three labels stay empty until `Work` fills them with either the success texts
            // or the upload error.
            doneTitle = L(card, "", 28, 32, 740, 42, 21f, Ok, true);
            doneSub = L(card, "", 28, 86, 740, 140, 10.5f, Soft);
            doneStats = L(card, "", 28, 240, 740, 120, 9.5f, Acc);
            doneStats.Font = new Font("Consolas", 9.5f);
            Button close = Btn(pageDone, "Kapat", 650, 444, 180, 44, false);
            close.Click += (s, e) => Close();
        }

        void Log(string s)
        {
            // Safe to call from the worker thread. Off the UI thread, the call is queued with
            // `BeginInvoke` and returns at once without waiting.
            if (InvokeRequired) { BeginInvoke(new Action<string>(Log), s); return; }
            log.Items.Add(DateTime.Now.ToString("HH:mm:ss") + "  " + s);
            // Scrolls so the newest line stays in view as entries are added.
            log.TopIndex = Math.Max(0, log.Items.Count - 1);
        }

        void UpdateStep(int idx, int p, string name, string state, string note)
        {
            // Called from the scanner's `OnStep` on the worker thread, and marshalled to the UI
            // thread the same way as `Log`.
            if (InvokeRequired) { BeginInvoke(new Action<int, int, string, string, string>(UpdateStep), idx, p, name, state, note); return; }
            pct = p; pctLbl.Text = p + "%"; stepLbl.Text = state == "run" ? "Taranıyor: " + name : name; bar.Invalidate();
            // An index outside the module list, such as -1, still updates the percent, header
            // text, bar and log, but no module row.
            if (idx >= 0 && idx < modStatusLbls.Length)
            {
                // "run" is blue, "high" red and "warn" orange. Any other state counts as finished
                // clean and shows green.
                Color c = state == "run" ? Acc : (state == "high" ? Bad : (state == "warn" ? WarnC : Ok));
                modDots[idx].BackColor = c;
                modStatusLbls[idx].ForeColor = c;
                modStatusLbls[idx].Text = state == "run" ? "Taranıyor…" : note;
            }
            // A running step logs "→ name". Any other state logs "✓ name (note)", using the same
            // note shown in the module row.
            if (state == "run") Log("→ " + name); else Log("✓ " + name + " (" + note + ")");
        }

        void Start()
        {
            pinErr.Text = "";
            // Normalizes the input and strips repeated prefixes four characters at a time. For
            // example, " zwn-zwn-123456" becomes "ZWN-ZWN-123456" and then "ZWN-123456". The
            // cleaned text is written back to the box.
            string pin = pinBox.Text.Trim().ToUpperInvariant().Replace(" ", "");
            while (pin.StartsWith("ZWN-ZWN-")) pin = pin.Substring(4);
            pinBox.Text = pin;
            // The bare prefilled "ZWN-" has 4 characters and is rejected. Anything of 6 characters
            // or more passes to the server check.
            if (pin.Length < 6) { pinErr.Text = "Yetkilinin verdiği PIN kodunu gir (ör. ZWN-123456)."; return; }
            if (!agree.Checked) { pinErr.Text = "Lütfen önce tarama onay kutusunu işaretle."; return; }
            // The button stays disabled while the worker runs. Only the PIN-failure path in `Work`
            // turns it back on.
            startBtn.Enabled = false; startBtn.Text = "PIN doğrulanıyor…";
            // A background thread, so the network calls and the scan do not block the UI, and a
            // still-running scan does not keep the process alive after the window closes.
            new System.Threading.Thread(() => Work(pin)) { IsBackground = true }.Start();
        }

        void Work(string pin)
        {
            int st;
            // `Http.Post` returns the response as a dictionary and the status code through `st`.
            var r = Http.Post("/api/scanner/start", new Dictionary<string, object> { { "pin", pin }, { "version", Program.Version } }, out st);
            // The scan proceeds only with HTTP 200 and a `token` in the response. Otherwise the
            // user stays on the PIN page and can retry.
            if (st != 200 || !r.ContainsKey("token"))
            {
                this.Invoke((Action)(() =>
                {
                    // Shows the server's `error` text when there is one, otherwise a message with
                    // the HTTP status.
                    pinErr.Text = r.ContainsKey("error") ? Convert.ToString(r["error"]) : ("PIN doğrulanamadı (HTTP " + st + ").");
                    startBtn.Enabled = true; startBtn.Text = "Derin Taramayı Başlat  →";
                }));
                return;
            }
            string token = Convert.ToString(r["token"]);
            string server = r.ContainsKey("server") ? Convert.ToString(r["server"]) : "";
            // `Invoke` blocks until the page switch and the stopwatch start have run, so the timer
            // is live before scanning begins.
            this.Invoke((Action)(() => { ShowPage(pageScan); scanSw = Stopwatch.StartNew(); uiTimer.Start(); }));
            Log("PIN doğrulandı — " + server);

            Scanner sc = new Scanner();
            // Forwards each scanner step into `UpdateStep`, which handles the thread switch
            // itself.
            sc.OnStep = (idx, p, name, state, note) => UpdateStep(idx, p, name, state, note);
            // Runs the whole scan synchronously on this worker thread. `Findings` and `Sys` are
            // read only after it returns.
            sc.Run();

            // Freezes the elapsed-time display at the scan's end. The upload that follows is not
            // counted.
            this.Invoke((Action)(() =>
            {
                if (scanSw != null) scanSw.Stop();
                uiTimer.Stop();
                stepLbl.Text = "Rapor sunucuya yükleniyor…";
            }));
            Log(string.Format("Rapor gönderiliyor ({0} bulgu)…", sc.Findings.Count));
            int sendSt = 0; Dictionary<string, object> fin = null;
            // Up to three upload attempts, with a 2.5 s pause after each one that is not accepted.
            // The report is rebuilt by `sc.Report()` on every attempt.
            for (int attempt = 0; attempt < 3; attempt++)
            {
                fin = Http.Post("/api/scanner/report", new Dictionary<string, object> { { "token", token }, { "report", sc.Report() } }, out sendSt);
                // Status 409 is handled the same as 200: the loop stops and the done page shows
                // success.
                if (sendSt == 200 || sendSt == 409) break;
                System.Threading.Thread.Sleep(2500);
            }

            // Severity counts come from each finding's "sev" entry. Findings with other severities
            // are counted only in the total.
            int high = sc.Findings.Count(f => f["sev"] == "high");
            int warn = sc.Findings.Count(f => f["sev"] == "warn");
            int procs = sc.Sys.ContainsKey("processes") ? Convert.ToInt32(sc.Sys["processes"]) : 0;
            int pe = sc.Sys.ContainsKey("peScanned") ? Convert.ToInt32(sc.Sys["peScanned"]) : 0;
            // The four execution-record counters are added together, and any key missing from
            // `Sys` counts as 0.
            int execRecs = (sc.Sys.ContainsKey("prefetch") ? Convert.ToInt32(sc.Sys["prefetch"]) : 0)
                         + (sc.Sys.ContainsKey("bam") ? Convert.ToInt32(sc.Sys["bam"]) : 0)
                         + (sc.Sys.ContainsKey("pca") ? Convert.ToInt32(sc.Sys["pca"]) : 0)
                         + (sc.Sys.ContainsKey("userAssist") ? Convert.ToInt32(sc.Sys["userAssist"]) : 0);
            // `durationMs` is converted to seconds, for example 45300 → 45.3, which shows as "45.3
            // saniye".
            double sec = sc.Sys.ContainsKey("durationMs") ? Convert.ToDouble(sc.Sys["durationMs"]) / 1000.0 : 0;

            this.Invoke((Action)(() =>
            {
                ShowPage(pageDone);
                // Same success rule as the retry loop. Any other final status, including 0 if the
                // call never set it, shows the failure page.
                if (sendSt == 200 || sendSt == 409)
                {
                    doneTitle.Text = "✓  Derin tarama tamamlandı — rapor gönderildi";
                    doneTitle.ForeColor = Ok;
                    doneSub.Text = "Raporun güvenli şekilde " + server + " yetkili paneline iletildi.\n\nŞimdi yetkiliye taramanın bittiğini haber verebilirsin. Sonuç jalbetro.online panelinde anında görünür.\nBu pencereyi güvenle kapatabilirsin.";
                    doneStats.Text = string.Format("Tarama Süresi      : {0:0.0} saniye (14 adli modül)\nİncelenen Program  : {1} süreç · {2} ikili (PE) derin tarama\nÇalıştırma Kaydı   : {3} kayıt (Prefetch + BAM + PCA + UserAssist)\nToplam Bulgu       : {4} yüksek · {5} uyarı · {6} toplam", sec, procs, pe, execRecs, high, warn, sc.Findings.Count);
                }
                else
                {
                    doneTitle.Text = "✕  Rapor yüklenemedi";
                    doneTitle.ForeColor = Bad;
                    // Uses the last response's `error` text if there is one, otherwise the final
                    // HTTP status. The user is told to ask for a new PIN.
                    doneSub.Text = "Rapor gönderilirken bir hata oluştu: " + (fin != null && fin.ContainsKey("error") ? Convert.ToString(fin["error"]) : ("HTTP " + sendSt)) + "\n\nİnternet bağlantını kontrol edip yetkiliden yeni PIN iste.";
                    doneStats.Text = "";
                }
            }));
        }
    }
}

/*
 * Collects traces from the local Windows machine (processes, windows, loaded modules, files,
 * registry, logs, journals and drivers) and scores them against fixed keyword lists to build a
 * report of findings, raw lists and system facts. Run calls fourteen module methods in a fixed
 * order and reports progress through OnStep before and after each one. Every module writes into
 * the shared Findings, Lists and Sys collections, through Add, ListAdd or direct assignment. The
 * process, module, plugin and recent-file steps also collect unsigned executables into a shared
 * set that the PE content scan reads later, so those modules must run before it. Report wraps the
 * collected state and is meant to be called after Run.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32;

namespace SelmeLia
{
    /// <summary>
    /// Holds all scan state in instance collections, so one instance serves one scan; calling Run
    /// twice on the same instance keeps earlier findings, and the dedup set suppresses any repeats.
    /// </summary>
    class Scanner
    {
        /// <summary>
        /// Each entry has exactly the keys sev, cat, title, detail and time, all strings. Only Add
        /// fills it, with at most 550 entries, and sev is one of "high", "warn" or "info".
        /// </summary>
        public readonly List<Dictionary<string, string>> Findings = new List<Dictionary<string, string>>();
        /// <summary>
        /// Named raw inventories such as processes, windows, prefetch or bam, each capped at 350
        /// masked items by ListAdd. A list exists only after its first item is added.
        /// </summary>
        public readonly Dictionary<string, List<string>> Lists = new Dictionary<string, List<string>>();
        /// <summary>
        /// Mixed-type facts (strings, ints, longs, doubles and bools) set directly by the modules.
        /// Report returns this same dictionary instance, not a snapshot.
        /// </summary>
        public readonly Dictionary<string, object> Sys = new Dictionary<string, object>();
        /// <summary>
        /// Called with module index, percent, module name, status ("run", "high", "warn" or "ok")
        /// and a detail text. The default is a no-op, so Run can call it without a null check.
        /// </summary>
        public Action<int, int, string, string, string> OnStep = (i, p, m, st, d) => { };

        /// <summary>
        /// Executables found unsigned while listing processes, FiveM modules, plugins, ASI files
        /// and recent downloads. DeepPeScan reads their content later. Case-insensitive, so the
        /// same path in different casing is kept once.
        /// </summary>
        readonly HashSet<string> unsignedCandidates = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Keys of findings already added. It keeps a module that sees the same trace twice, or two
        /// modules that report it the same way, from producing duplicate entries.
        /// </summary>
        readonly HashSet<string> dedup = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Display names that pair by index with the action array in Run; both have fourteen
        /// entries, so adding a module means adding a name at the same position.
        /// </summary>
        public static readonly string[] ModuleNames = {
            "Sistem & Adli Servis Bütünlüğü",
            "Çalışan Programlar & Açık Pencereler",
            "FiveM Enjekte DLL & Bellek Modülleri",
            "FiveM Modları, Eklentiler & Log İncelemesi",
            "İmzasız İkili (PE) Derin İmza Taraması",
            "Windows Defender İstisnaları",
            "Prefetch Çalıştırma Geçmişi",
            "BAM & PCA (Uyumluluk Deposu)",
            "UserAssist, MuiCache & Son Açılanlar",
            "Geri Dönüşüm Kutusu & Silinenler",
            "NTFS USN Journal (Shift+Delete İzleri)",
            "Kullanıcı Klasörleri & Gizli Arşivler",
            "DNS Önbelleği, Hosts & USB Geçmişi",
            "Kernel Sürücüleri & Olay Günlükleri"
        };

        /// <summary>
        /// Strong keywords. Match checks this list before Warn and stops at the first element found
        /// as a substring, so the order decides which keyword is reported.
        /// </summary>
        static readonly string[] High = {
            "eulen", "redengine", "red engine", "skript.gg", "skriptgg", "hxcheats", "hx cheats", "hx-cheats",
            "macho", "machocheats", "lynxmenu", "lynx menu", "lynx8", "hammafia", "ham mafia", "desudo",
            "tzproject", "tz project", "tzxcheats", "susano", "keyser", "lumia", "phaze", "brutan", "dopamine menu",
            "fendinx", "nexusmenu", "nexus menu", "absolute menu", "fallout menu", "cheatengine", "cheat engine",
            "ksdumper", "xenos", "extreme injector", "extremeinjector", "gh injector", "ghinjector", "kdmapper",
            "kdu.exe", "aimbot", "triggerbot", "wallhack", "modmenu", "mod menu", "fivem cheat", "fivemcheat",
            "lua executor", "luaexecutor", "norecoil", "no recoil", "no-recoil", "silent aim", "silentaim",
            "hitbox", "magic bullet", "rage menu", "ragemenu", "fivem hack", "fivemhack", "fivem external",
            "fivemexternal", "fxdumper", "cfxdumper", "resourcedumper", "fivemspoofer", "hwidspoofer",
            "temp spoofer", "perm spoofer", "amifldrv", "macchanger", "woofer", "sync.top", "unknowncheats"
        };

        /// <summary>
        /// Weaker, general keywords that Match checks only when no High keyword occurs. For
        /// example, "my cheat.exe" contains no High entry but contains "cheat", so it scores "warn"
        /// with hit "cheat".
        /// </summary>
        static readonly string[] Warn = {
            "injector", "executor", "spoofer", "hwid", "cheat", "hack", "bypass", "processhacker", "process hacker",
            "systeminformer", "x64dbg", "x32dbg", "ollydbg", "dnspy", "ida64", "ida pro", "reclass", "dumper",
            "menu loader", "macro", "autoclick", "ahk", "autohotkey", "wireshark", "fiddler", "httpdebugger"
        };

        // PE içeriğinde aranan güçlü hile ifadeleri
        static readonly string[] PeHighSignatures = {
            "eulencheats", "redengine", "skript.gg", "hxcheats", "machocheats", "tzproject", "citizen-scripting-lua",
            "adhesive.dll", "silentaim", "magicbullet", "triggerbot", "luaexecutor", "loadresourcefile",
            "giveweapontoped", "setentityinvincible", "fivem_gtaprocess", "kdmapper", "iqvw64e",
            "manualmap", "reflective_dll"
        };

        /// <summary>
        /// Substrings checked only against host names from the DNS cache. Any single one found
        /// yields a high finding.
        /// </summary>
        static readonly string[] CheatDomains = {
            "eulencheats", "redengine", "skript.gg", "hxcheats", "machocheats", "tzproject", "tzxcheats",
            "unknowncheats", "keyauth", "auth.gg", "susano", "lumia", "fxdumper", "sync.top", "fivemcheats",
            "cheater.fun", "guidedhacking", "cheatengine"
        };

        // Klasörleri sınırlar (taklit riski düşük) ama beyaz listede SADECE yol parçası olarak geçer.
        static readonly string[] SafeOverlay = {
            "discord", "steam", "nvidia", "nvda", "amd", "radeon", "obs", "rtss", "rivatuner", "msi afterburner",
            "medal", "overwolf", "reshade", "geforce", "intel", "logitech", "razer", "corsair", "steelseries",
            "teamspeak", "microsoft", "windows", "epic games", "rockstar", "battleye", "easyanticheat",
            "fivem", "citizenfx", "cfx", "vulkan", "nahimic", "realtek", "asus", "msi\\", "wallpaper engine",
            "outplayed", "spotify", "chrome", "brave", "opera", "firefox", "edge", "vscode", "code.exe", "node.exe"
        };

        /// <summary>
        /// Read once at type load. Mask uses it to hide the profile folder name in report text.
        /// </summary>
        static readonly string UserName = Environment.UserName;
        /// <summary>
        /// Resolves to the local application data folder plus FiveM\FiveM.app. Modules treat DLLs
        /// under it as part of the client, and look for mods, plugins and logs inside it.
        /// </summary>
        static readonly string FiveMApp = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "FiveM", "FiveM.app");

        /// <summary>
        /// Maps null to an empty string and lowercases it invariantly, so every substring test in
        /// this class is case-insensitive.
        /// </summary>
        static string Norm(string s) { return (s ?? "").ToLowerInvariant(); }

        /// <summary>
        /// Returns "high", "warn" or null, and sets hit to the keyword found. Matching is a plain
        /// substring test on lowercased text, so "RedEngine_v2.exe" scores "high" with hit
        /// "redengine". Keywords are not matched as whole words.
        /// </summary>
        public static string Match(string text, out string hit)
        {
            hit = null;
            string n = Norm(text);
            if (n.Length == 0) return null;
            // Text containing either of these two substrings is never scored, whatever other
            // keywords it holds.
            if (n.Contains("selmelia") || n.Contains("jalbetro")) return null;
            foreach (string k in High) { if (n.Contains(k)) { hit = k; return "high"; } }
            foreach (string k in Warn) { if (n.Contains(k)) { hit = k; return "warn"; } }
            return null;
        }

        /// <summary>
        /// Central sink for findings: masks the user name in the detail, builds a deduplication
        /// key, and stores a five-field entry. The entry limit and the dedup check can both make a
        /// call do nothing without any signal.
        /// </summary>
        void Add(string sev, string cat, string title, string detail, DateTime? when)
        {
            // Hard limit of 550 findings. Once reached, later modules add nothing more, and their
            // per-module counts in Run show no change.
            if (Findings.Count >= 550) return;
            string det = Mask(detail ?? "");
            // The stored time is part of the key, so the same finding at a different minute is
            // kept as a separate entry.
            string time = when.HasValue ? when.Value.ToLocalTime().ToString("yyyy-MM-dd HH:mm") : "";
            // The key uses the masked detail, so two paths that differ only in the user profile
            // name collapse into one finding.
            string key = sev + "|" + cat + "|" + title + "|" + det + "|" + time;
            // HashSet.Add returns false for a key already present, which ends the call before
            // anything is stored.
            if (!dedup.Add(key)) return;
            Findings.Add(new Dictionary<string, string>
            {
                { "sev", sev }, { "cat", cat }, { "title", title }, { "detail", det },
                { "time", time }
            });
        }

        /// <summary>
        /// Creates the named list on first use. Items beyond 350 are dropped silently, so the lists
        /// show a sample, not a full inventory.
        /// </summary>
        void ListAdd(string list, string item)
        {
            List<string> l; if (!Lists.TryGetValue(list, out l)) { l = new List<string>(); Lists[list] = l; }
            if (l.Count < 350) l.Add(Mask(item));
        }

        // Windows kullanıcı adını rapordan çıkarır (gizlilik)
        static string Mask(string s)
        {
            // Empty input or an empty user name is returned unchanged, which also avoids searching
            // for "\Users\\" with no name.
            if (string.IsNullOrEmpty(s) || string.IsNullOrEmpty(UserName)) return s;
            // Only the first occurrence, matched case-insensitively, is replaced. A second profile
            // segment in the same text stays visible.
            int i = s.IndexOf("\\Users\\" + UserName + "\\", StringComparison.OrdinalIgnoreCase);
            // The 8 is the length of "\Users\" plus the trailing backslash. For a user name "abc"
            // in "C:\Users\abc\Desktop\x.exe", the match index is 2, so the tail starts at 2 + 8 +
            // 3 = 13 and the result is "C:\Users\<user>\Desktop\x.exe".
            if (i >= 0) s = s.Substring(0, i) + "\\Users\\<user>\\" + s.Substring(i + 8 + UserName.Length);
            return s;
        }

        /// <summary>
        /// Any exception, including a missing or unreadable file, counts as unsigned. Only an
        /// embedded Authenticode signature counts, and only when it matches the file and chains
        /// to a trusted root; a self-made or copied certificate counts as unsigned.
        /// </summary>
        static bool IsSigned(string file)
        {
            // Only a return value of zero from the native check counts as signed.
            try { return Native.VerifySignature(file) == 0; }
            catch { return false; }
        }

        /// <summary>
        /// Substring tests on the lowercased path. "\temp\" also covers the Windows temp folder and
        /// any other folder named temp, not only the user's.
        /// </summary>
        static bool InUserFolder(string p)
        {
            string n = Norm(p);
            return n.Contains("\\appdata\\local\\temp\\") || n.Contains("\\downloads\\") || n.Contains("\\desktop\\")
                || n.Contains("\\appdata\\roaming\\") || n.Contains("\\documents\\") || n.Contains("\\temp\\") || n.Contains("\\onedrive\\");
        }

        /// <summary>
        /// Returns true when any overlay fragment occurs anywhere in the path, or when the path
        /// starts with the Windows folder. For example "d:\games\steam\x.dll" is safe because it
        /// contains "steam", whatever its folder is called.
        /// </summary>
        static bool IsSafe(string p)
        {
            string n = Norm(p);
            foreach (string s in SafeOverlay) if (n.Contains(s)) return true;
            // Read on every call. The prefix test needs the path to begin with the same drive
            // letter and folder spelling, after lowercasing.
            string win = Norm(Environment.GetFolderPath(Environment.SpecialFolder.Windows));
            return n.StartsWith(win);
        }

        // ==================================================================================
        public void Run()
        {
            // Measures the whole run. Its elapsed time is stored as Sys["durationMs"], which
            // Report also copies to the top level.
            Stopwatch sw = Stopwatch.StartNew();
            // The order matters. SysAndServices sets Sys["admin"] before it is read there, and the
            // steps that fill unsignedCandidates (processes, FiveM modules, FiveM folders) come
            // before DeepPeScan, which scans that set.
            Action[] mods = {
                SysAndServices, ProcessesAndWindows, FiveMModules, FiveMFoldersAndLogs,
                DeepPeScan, DefenderExclusions, Prefetch, BamAndPca, UserAssistAndRecent,
                RecycleBin, UsnJournalScan, UserFolders, DnsHostsAndUsb, DriversAndEventLogs
            };
            for (int i = 0; i < mods.Length; i++)
            {
                // Start percentage of module i out of 14. For i = 1 it is round(7.14) = 7. For i =
                // 0 it is 0, which the next OnStep call raises to 2.
                int basePct = (int)Math.Round(i * 100.0 / mods.Length);
                // Counts high and warn findings before the module runs. The difference afterwards
                // gives that module's own status, and it stays accurate because Findings only
                // grows.
                int h0 = Findings.Count(f => f["sev"] == "high"), w0 = Findings.Count(f => f["sev"] == "warn");
                // The detail text means "being inspected", shown while the module runs.
                OnStep(i, Math.Max(2, basePct), ModuleNames[i], "run", "İnceleniyor…");
                // A module that throws is recorded as an info finding named after the module, and
                // the loop goes on with the next module. Findings the module added before the
                // exception are kept.
                try { mods[i](); }
                catch (Exception ex) { Add("info", "error", ModuleNames[i] + " kontrol edilemedi", ex.GetType().Name + ": " + ex.Message, null); }
                int h1 = Findings.Count(f => f["sev"] == "high") - h0, w1 = Findings.Count(f => f["sev"] == "warn") - w0;
                // High outranks warn. A module that added 1 high and 4 warn findings is reported
                // as "high" with detail "1 yüksek bulgu", and the warn count is not shown.
                string st = h1 > 0 ? "high" : (w1 > 0 ? "warn" : "ok");
                string det = h1 > 0 ? (h1 + " yüksek bulgu") : (w1 > 0 ? (w1 + " uyarı") : "Temiz");
                int pct = (int)Math.Round((i + 1) * 100.0 / mods.Length);
                OnStep(i, pct, ModuleNames[i], st, det);
            }
            // Written only after all modules finish, so a Report taken during a run shows 0 for
            // the duration.
            Sys["durationMs"] = sw.ElapsedMilliseconds; Sys["modules"] = mods.Length;
        }

        // ---------------- 1. Sistem & Servisler ----------------
        void SysAndServices()
        {
            // Fallback OS text from the runtime. The registry block below replaces it when the
            // version key can be read.
            Sys["os"] = Environment.OSVersion.VersionString + (Environment.Is64BitOperatingSystem ? " x64" : "");
            try
            {
                using (RegistryKey k = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion"))
                    if (k != null)
                    {
                        string pname = Convert.ToString(k.GetValue("ProductName") ?? "Windows");
                        string build = Convert.ToString(k.GetValue("CurrentBuild") ?? "");
                        // The product name in the registry can still say Windows 10 on Windows 11
                        // builds, so a build of 22000 or higher rewrites the name. For example,
                        // build "22631" with "Windows 10 Pro" becomes "Windows 11 Pro".
                        int b; if (int.TryParse(build, out b) && b >= 22000 && pname.IndexOf("Windows 10", StringComparison.OrdinalIgnoreCase) >= 0) pname = pname.Replace("Windows 10", "Windows 11");
                        // A missing DisplayVersion leaves a double space in the formatted string,
                        // which Replace and Trim reduce to a single space.
                        Sys["os"] = string.Format("{0} {1} (build {2})", pname, k.GetValue("DisplayVersion") ?? "", build).Replace("  ", " ").Trim();
                    }
            }
            catch { }
            // Converts milliseconds to hours. For example 5,400,000 ms becomes 1.5 hours.
            double uptime = Native.UptimeMs() / 3600000.0;
            Sys["uptimeHours"] = Math.Round(uptime, 2);
            Sys["admin"] = new System.Security.Principal.WindowsPrincipal(System.Security.Principal.WindowsIdentity.GetCurrent()).IsInRole(System.Security.Principal.WindowsBuiltInRole.Administrator);
            Sys["scanner"] = Program.Version;
            Sys["localTime"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

            // Any process whose lowercased name starts with "fivem" counts as running, so helper
            // processes with that prefix count too.
            bool fivemRunning = Process.GetProcesses().Any(p => Norm(p.ProcessName).StartsWith("fivem"));
            Sys["fivemRunning"] = fivemRunning;
            Sys["fivemInstalled"] = Directory.Exists(FiveMApp);
            // The cast relies on Sys["admin"] being set a few lines above in this same method.
            if (!(bool)Sys["admin"]) Add("warn", "system", "Tarayıcı yönetici olarak çalıştırılmadı", "Prefetch, BAM, USN Journal, sürücüler ve olay günlükleri eksik olabilir.", null);
            // 0.25 hours is 15 minutes. The detail shows minutes, so an uptime of 0.1 hours prints
            // as 6.
            if (uptime < 0.25) Add("warn", "system", "Bilgisayar taramadan hemen önce yeniden başlatılmış", string.Format("Açık kalma süresi {0:0} dakika — yeniden başlatma bellekteki hile izlerini temizler.", uptime * 60), null);
            if (!fivemRunning) Add("info", "system", "FiveM şu an açık değil", "Enjekte DLL kontrolü için FiveM'in açık ve sunucuya bağlı olması gerekir.", null);

            // Services whose state is always listed, each with a description. Lookup by name is
            // case-insensitive.
            var wanted = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                { "SysMain", "Prefetch / Superfetch servisi" },
                { "DPS", "Tanılama İlkesi Servisi (çalıştırma izleri)" },
                { "PcaSvc", "Program Uyumluluk Yardımcısı (PCA izleri)" },
                { "EventLog", "Windows Olay Günlüğü servisi" },
                { "DiagTrack", "Bağlı Kullanıcı Deneyimleri ve Telemetri" }
            };
            try
            {
                using (var q = new ManagementObjectSearcher("SELECT Name, State, StartMode FROM Win32_Service"))
                {
                    int c = 0;
                    // Enumerates every installed service once. c counts all of them, not only the
                    // wanted ones.
                    foreach (ManagementObject s in q.Get())
                    {
                        c++;
                        string name = Convert.ToString(s["Name"] ?? ""), state = Convert.ToString(s["State"] ?? ""), start = Convert.ToString(s["StartMode"] ?? ""), desc;
                        if (wanted.TryGetValue(name, out desc))
                        {
                            ListAdd("services", string.Format("{0,-12} {1,-10} ({2}) — {3}", name, state, start, desc));
                            // A wanted service that is stopped, paused or in any other state
                            // except Running gives a finding.
                            if (!state.Equals("Running", StringComparison.OrdinalIgnoreCase))
                            {
                                // A stopped event log service, or any wanted service set to
                                // Disabled, is a warning. A wanted service that is only stopped
                                // with another start mode is info.
                                string sev = (name.Equals("EventLog", StringComparison.OrdinalIgnoreCase) || start.Equals("Disabled", StringComparison.OrdinalIgnoreCase)) ? "warn" : "info";
                                Add(sev, "service", "Adli servis çalışmıyor: " + name, string.Format("{0} — Durum: {1}, Başlangıç: {2}", desc, state, start), null);
                            }
                        }
                        else
                        {
                            // Services not in the wanted table are reported only on a high keyword
                            // match in their name. Warn-level matches are ignored here.
                            string sev = Match(name, out string h);
                            if (sev == "high") Add("high", "service", "Şüpheli Windows servisi: " + name, string.Format("Durum: {0} [{1}]", state, h), null);
                        }
                    }
                    Sys["services"] = c;
                }
            }
            catch { }
        }

        // ---------------- 2. Çalışan Process & Açık Pencereler ----------------
        void ProcessesAndWindows()
        {
            // The scanner's own process is skipped so that its own name and path do not show up in
            // the results.
            int count = 0; int self = Process.GetCurrentProcess().Id;
            foreach (Process p in Process.GetProcesses())
            {
                if (p.Id == self) continue;
                string path = null;
                // MainModule throws for processes this process cannot open, for example system or
                // elevated ones when not running as admin. Those keep a null path and are matched
                // by name only.
                try { path = p.MainModule.FileName; } catch { }
                string line = p.ProcessName + (path != null ? "  " + path : "");
                ListAdd("processes", line); count++;
                string hitAll;
                // Name and path are matched as one string, so a keyword in a folder name flags the
                // process even when its file name is harmless.
                string sev = Match(p.ProcessName + " " + (path ?? ""), out hitAll);
                // Only the first branch that applies runs. An unsigned exe from a user folder gets
                // a warn finding, while any other unsigned, non-safe file is only queued for the
                // PE scan. Because && short-circuits, the signature check runs only when the
                // earlier tests pass.
                if (sev != null)
                    Add(sev, "process", "Şüpheli program çalışıyor: " + p.ProcessName, (path ?? p.ProcessName) + "  [" + hitAll + "]", null);
                else if (path != null && InUserFolder(path) && path.EndsWith(".exe", StringComparison.OrdinalIgnoreCase) && !IsSafe(path) && !IsSigned(path))
                {
                    Add("warn", "process", "Kullanıcı klasöründen çalışan imzasız program: " + p.ProcessName, path, null);
                    // Queued so that DeepPeScan later reads this file's content for signatures.
                    unsignedCandidates.Add(path);
                }
                else if (path != null && !IsSafe(path) && !IsSigned(path) && File.Exists(path)) unsignedCandidates.Add(path);
            }
            Sys["processes"] = count;

            int winCount = 0;
            // The callback runs once for each top-level window. Returning true keeps the
            // enumeration going, so every window is visited.
            Native.EnumWindows((hWnd, lParam) =>
            {
                int len = Native.GetWindowTextLength(hWnd);
                // Zero-length titles and titles longer than 256 characters are skipped before any
                // buffer is allocated.
                if (len <= 0 || len > 256) return true;
                StringBuilder sb = new StringBuilder(len + 1);
                Native.GetWindowText(hWnd, sb, sb.Capacity);
                string title = sb.ToString().Trim();
                // Titles shorter than three characters after trimming are neither counted nor
                // listed.
                if (title.Length < 3) return true;
                winCount++;
                ListAdd("windows", title);
                string hit; string sev = Match(title, out hit);
                // Window titles give a finding only on a high match. Warn keywords are too common
                // in ordinary titles.
                if (sev == "high") Add("high", "window", "Şüpheli açık pencere tespit edildi: " + title, "Pencere başlığı [" + hit + "]", null);
                return true;
            }, IntPtr.Zero);
            Sys["windows"] = winCount;
        }

        // ---------------- 3. FiveM Modülleri ----------------
        void FiveMModules()
        {
            // Lowercased once so that the prefix test on each module path below is
            // case-insensitive.
            string appLow = Norm(FiveMApp);
            int total = 0;
            // Same prefix rule as SysAndServices. With no such process running, the loop body
            // never runs and total stays 0.
            foreach (Process p in Process.GetProcesses().Where(x => Norm(x.ProcessName).StartsWith("fivem")))
            {
                ProcessModuleCollection mods;
                // Reading Modules can throw for a process this scanner cannot open, for example
                // without admin rights or across bitness. That gives an info finding and moves to
                // the next process.
                try { mods = p.Modules; }
                catch (Exception ex) { Add("info", "inject", "FiveM modülleri okunamadı", ex.Message, null); continue; }
                foreach (ProcessModule m in mods)
                {
                    string path = m.FileName ?? ""; total++;
                    string low = Norm(path);
                    string hit; string sev = Match(Path.GetFileName(path) + " " + path, out hit);
                    // A high match always wins. Otherwise a DLL gives a finding only if it is
                    // outside the FiveM.app folder, not under a Program Files path, not safe and
                    // not signed, in that order, so the signature check runs last.
                    if (sev == "high")
                        Add("high", "inject", "FiveM'e yüklü hile DLL'i: " + Path.GetFileName(path), path + "  [" + hit + "]", null);
                    else if (!low.StartsWith(appLow) && !IsSafe(path) && !low.Contains("\\program files") && !IsSigned(path))
                    {
                        bool inUser = InUserFolder(path);
                        // An unsigned DLL from a user folder is high, elsewhere warn. The time is
                        // the file's last write, or none when the file no longer exists on disk.
                        Add(inUser ? "high" : "warn", "inject", "FiveM'e yüklü imzasız DLL" + (inUser ? " (kullanıcı klasöründen)" : "") + ": " + Path.GetFileName(path), path, File.Exists(path) ? (DateTime?)File.GetLastWriteTime(path) : null);
                        ListAdd("fivemModules", path);
                        if (File.Exists(path)) unsignedCandidates.Add(path);
                    }
                }
            }
            Sys["fivemModules"] = total;
        }

        // ---------------- 4. FiveM Mods / Plugins / Log ----------------
        void FiveMFoldersAndLogs()
        {
            // mods
            string mods = Path.Combine(FiveMApp, "mods");
            // Files up to one level of subfolders deep (depth 2) are listed and scored by file
            // name only.
            if (Directory.Exists(mods))
            {
                foreach (string f in SafeFiles(mods, "*.*", 2))
                {
                    var fi = new FileInfo(f);
                    // Size in whole KiB using integer division, so a 1,500-byte file shows as 1
                    // KB.
                    ListAdd("fivemMods", fi.Name + "  (" + fi.Length / 1024 + " KB, " + fi.LastWriteTime.ToString("yyyy-MM-dd") + ")");
                    string hit; string sev = Match(fi.Name, out hit); string n = Norm(fi.Name);
                    // Three tiers: a keyword match is high, a name containing a weapon/ped-type
                    // word is warn, and any other .rpf is info. Files that are none of these are
                    // only listed.
                    if (sev == "high") Add("high", "rpf", "FiveM mods klasöründe hile RPF dosyası: " + fi.Name, f + "  [" + hit + "]", fi.LastWriteTime);
                    else if (n.Contains("weapon") || n.Contains("recoil") || n.Contains("ped") || n.Contains("bullet") || n.Contains("meta") || n.Contains("hitbox") || n.Contains("damage"))
                        Add("warn", "rpf", "FiveM mods klasöründe silah/ped modu: " + fi.Name, f, fi.LastWriteTime);
                    else if (n.EndsWith(".rpf")) Add("info", "rpf", "FiveM mods klasöründe RPF modu: " + fi.Name, f, fi.LastWriteTime);
                }
            }
            // plugins
            string plugins = Path.Combine(FiveMApp, "plugins");
            if (Directory.Exists(plugins))
            {
                // Plugin folder, again up to one subfolder level deep.
                foreach (string f in SafeFiles(plugins, "*.*", 2))
                {
                    var fi = new FileInfo(f);
                    string n = Norm(fi.Name);
                    // Only .dll, .asi and .exe files are looked at. Every one of them is listed
                    // and queued for the PE scan, signed or not.
                    if (!(n.EndsWith(".dll") || n.EndsWith(".asi") || n.EndsWith(".exe"))) continue;
                    ListAdd("fivemPlugins", fi.Name); unsignedCandidates.Add(f);
                    string hit; string sev = Match(fi.Name, out hit);
                    // Any keyword match, warn or high, is raised to high here. Names outside the
                    // small allowlist of graphics DLLs give a warn.
                    if (sev != null) Add("high", "plugin", "FiveM plugins klasöründe hile eklentisi: " + fi.Name, f + "  [" + hit + "]", fi.LastWriteTime);
                    else if (!n.Contains("reshade") && n != "dxgi.dll" && n != "d3d11.dll") Add("warn", "plugin", "FiveM plugins klasöründe bilinmeyen DLL/ASI: " + fi.Name, f, fi.LastWriteTime);
                }
            }
            // logs
            string logs = Path.Combine(FiveMApp, "logs");
            if (Directory.Exists(logs))
            {
                // Only the three most recently written client logs are read.
                foreach (FileInfo fi in new DirectoryInfo(logs).GetFiles("CitizenFX_log_*.log").OrderByDescending(x => x.LastWriteTime).Take(3))
                {
                    try
                    {
                        // FileShare.ReadWrite lets the log be opened while the client still has it
                        // open for writing.
                        using (var fs = new FileStream(fi.FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                        using (var sr = new StreamReader(fs))
                        {
                            string line; int n = 0;
                            // At most 6,000 lines are read from each log.
                            while ((line = sr.ReadLine()) != null && n < 6000)
                            {
                                n++;
                                string hit; string sev = Match(line, out hit);
                                if (sev == "high")
                                {
                                    Add("high", "fivem_log", "FiveM logunda hile izi: " + hit, fi.Name + " → " + line.Trim().Substring(0, Math.Min(180, line.Trim().Length)), fi.LastWriteTime);
                                    // Stops at the first high match, so each log file gives at
                                    // most one finding.
                                    break;
                                }
                            }
                        }
                    }
                    catch { }
                }
            }
            // GTA V dizini
            string gtaDir = null;
            // The 32-bit registry view path is tried first. The first key that has an
            // InstallFolder value wins.
            foreach (string rk in new[] { @"SOFTWARE\WOW6432Node\Rockstar Games\Grand Theft Auto V", @"SOFTWARE\Rockstar Games\Grand Theft Auto V" })
            {
                try { using (var k = Registry.LocalMachine.OpenSubKey(rk)) if (k != null && k.GetValue("InstallFolder") != null) { gtaDir = k.GetValue("InstallFolder").ToString(); break; } }
                catch { }
            }
            if (gtaDir != null && Directory.Exists(gtaDir))
            {
                Sys["gtaFolder"] = true;
                // Depth 1 means only the install folder itself. Every .asi file there is a warning
                // and is queued for the PE scan.
                foreach (string f in SafeFiles(gtaDir, "*.asi", 1))
                {
                    Add("warn", "plugin", "GTA V klasöründe ASI eklentisi: " + Path.GetFileName(f), f, SafeTime(f)); unsignedCandidates.Add(f);
                }
                string gmods = Path.Combine(gtaDir, "mods");
                if (Directory.Exists(gmods))
                    foreach (string f in SafeFiles(gmods, "*.rpf", 3))
                    {
                        // Matched on the full path, so a keyword in a subfolder name also counts.
                        // Any match is reported as high.
                        string hit; string sev = Match(f, out hit);
                        if (sev != null) Add("high", "rpf", "GTA V mods klasöründe hile RPF dosyası: " + Path.GetFileName(f), f + "  [" + hit + "]", SafeTime(f));
                    }
            }
        }

        // ---------------- 5. Derin PE imza taraması ----------------
        void DeepPeScan()
        {
            // The profile folder is used to build the Downloads path.
            string profile = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            // Three roots: Downloads, Desktop and the temp folder, each searched up to one
            // subfolder level deep.
            string[] roots = { Path.Combine(profile, "Downloads"), Environment.GetFolderPath(Environment.SpecialFolder.Desktop), Path.GetTempPath() };
            var candidates = new List<FileInfo>();
            foreach (string r in roots)
            {
                if (!Directory.Exists(r)) continue;
                foreach (string f in SafeFiles(r, "*.*", 2))
                {
                    string ext = Norm(Path.GetExtension(f));
                    if (ext != ".exe" && ext != ".dll" && ext != ".asi") continue;
                    // Keeps files larger than 4,096 bytes, smaller than 47,185,920 bytes (45 MiB)
                    // and written within the last 21 days. Files whose details cannot be read are
                    // skipped.
                    try { var fi = new FileInfo(f); if (fi.Length > 4096 && fi.Length < 47185920L && fi.LastWriteTime > DateTime.Now.AddDays(-21)) candidates.Add(fi); } catch { }
                }
            }
            // Only the 45 most recently written files are checked. Safe paths are skipped before
            // the signature check, and unsigned ones join the shared set.
            foreach (FileInfo f in candidates.OrderByDescending(x => x.LastWriteTime).Take(45))
            {
                if (IsSafe(f.FullName)) continue;
                if (!IsSigned(f.FullName)) unsignedCandidates.Add(f.FullName);
            }

            int scanned = 0;
            byte[] buf = new byte[2 * 1024 * 1024];
            // Scans at most 60 entries in the order the set gives them, which may include files
            // queued by earlier modules.
            foreach (string file in unsignedCandidates.Take(60))
            {
                if (!File.Exists(file)) continue;
                string low = Norm(file);
                if (low.Contains("selmelia") || low.Contains("jalbetro")) continue;
                int read;
                // A single Read of up to 2 MiB, so only the start of the file is searched, and a
                // short read leaves the rest out. The buffer is reused for every file.
                try { using (var fs = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)) read = fs.Read(buf, 0, buf.Length); } catch { continue; }
                if (read < 64 || buf[0] != 77 || buf[1] != 90) continue; // MZ
                scanned++;
                // Only bytes up to read are decoded, so leftover data from a previous file in the
                // buffer is never searched. ASCII decoding finds only single-byte text, not UTF-16
                // strings.
                string txt = Encoding.ASCII.GetString(buf, 0, read).ToLowerInvariant();
                var hits = new List<string>();
                foreach (string s in PeHighSignatures) if (txt.Contains(s)) hits.Add(s);
                bool imgui = txt.Contains("imgui") || txt.Contains("dear imgui");
                bool injectApi = txt.Contains("createremotethread") && (txt.Contains("virtualallocex") || txt.Contains("ntwritevirtualmemory"));
                // High needs two or more signature strings, or one plus an ImGui or injection-API
                // sign. For example, "kdmapper" alone with "imgui" scores high, while "imgui"
                // alone gives nothing.
                if (hits.Count >= 2 || (hits.Count == 1 && (imgui || injectApi)))
                    Add("high", "pe_deep", "İkili (PE) içinde hile imzası bulundu: " + Path.GetFileName(file), file + "  [imzalar: " + string.Join(", ", hits.Take(5)) + (imgui ? ", ImGui" : "") + (injectApi ? ", InjectAPI" : "") + "]", SafeTime(file));
                else if (injectApi && InUserFolder(file))
                    Add("warn", "pe_deep", "İmzasız dosyada DLL enjeksiyon API'si (CreateRemoteThread): " + Path.GetFileName(file), file, SafeTime(file));
            }
            Sys["peScanned"] = scanned;
        }

        // ---------------- 6. Defender istisnaları ----------------
        void DefenderExclusions()
        {
            int count = 0;
            // Each exclusion type has its own registry key, and the excluded items are stored as
            // value names, not as values.
            foreach (string kind in new[] { "Paths", "Processes", "Extensions" })
            {
                try
                {
                    // A missing key skips that type through continue. Any exception, for example
                    // from denied access without admin rights, is caught for that type only.
                    using (RegistryKey k = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows Defender\Exclusions\" + kind))
                    {
                        if (k == null) continue;
                        foreach (string name in k.GetValueNames())
                        {
                            if (string.IsNullOrWhiteSpace(name)) continue;
                            count++;
                            ListAdd("defenderExclusions", "[" + kind + "] " + name);
                            string hit; string sev = Match(name, out hit);
                            // Any keyword match, warn or high, is reported as high. Only path
                            // exclusions are also checked for user folders.
                            if (sev != null) Add("high", "defender", "Defender istisnasında hile yolu/dosyası: " + name, kind + " → " + name + "  [" + hit + "]", null);
                            else if (kind == "Paths" && InUserFolder(name) && !IsSafe(name)) Add("warn", "defender", "Kullanıcı klasörü Defender istisnasına eklenmiş", name, null);
                        }
                    }
                }
                catch { }
            }
            Sys["defenderExclusions"] = count;
        }

        // ---------------- 7. Prefetch ----------------
        void Prefetch()
        {
            string dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "Prefetch");
            try
            {
                // A missing value is read as 3, so only an explicit 0 is flagged.
                using (RegistryKey k = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\Session Manager\Memory Management\PrefetchParameters"))
                    if (k != null && Convert.ToInt32(k.GetValue("EnablePrefetcher", 3)) == 0)
                        Add("warn", "trace", "Prefetch kapalı", "EnablePrefetcher = 0 (genellikle çalıştırma izlerini gizlemek için kapatılır).", null);
            }
            catch { }
            // With no folder there is nothing more to inspect, so the module returns after the
            // warning.
            if (!Directory.Exists(dir)) { Add("warn", "trace", "Prefetch klasörü bulunamadı", dir, null); return; }
            FileInfo[] pfs = new DirectoryInfo(dir).GetFiles("*.pf");
            Sys["prefetch"] = pfs.Length;
            // Fewer than 15 .pf files counts as a nearly empty folder. Zero files also falls here.
            if (pfs.Length < 15) Add("warn", "trace", "Prefetch klasörü neredeyse boş (yakın zamanda temizlenmiş olabilir)", pfs.Length + " kayıt", null);
            DateTime cutoff = DateTime.Now.AddDays(-14);
            foreach (FileInfo fi in pfs.OrderByDescending(x => x.LastWriteTime))
            {
                // Cuts the hash part after the last hyphen. For example "NOTEPAD.EXE-0A1B2C3D.pf"
                // becomes "NOTEPAD.EXE". A name with no hyphen keeps its full name, including .pf.
                string name = fi.Name.Contains("-") ? fi.Name.Substring(0, fi.Name.LastIndexOf('-')) : fi.Name;
                // Only the last 14 days are listed, but every prefetch file, however old, is still
                // matched against the keywords.
                if (fi.LastWriteTime >= cutoff) ListAdd("prefetch", fi.LastWriteTime.ToString("MM-dd HH:mm") + "  " + name);
                string hit; string sev = Match(name, out hit);
                if (sev != null) Add(sev, "prefetch", "Çalıştırıldı (Prefetch): " + name, "Son çalışma " + fi.LastWriteTime.ToString("yyyy-MM-dd HH:mm") + "  [" + hit + "]", fi.LastWriteTime);
            }
        }

        /// <summary>
        /// Gives the device path behind a drive letter. A return of 0 means failure.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        static extern uint QueryDosDevice(string lpDeviceName, StringBuilder lpTargetPath, int ucchMax);

        /// <summary>
        /// Maps NT device paths to drive letters so that BAM entries can be shown and checked as
        /// normal paths.
        /// </summary>
        static Dictionary<string, string> DeviceMap()
        {
            // \Device\HarddiskVolumeN -> X:
            var map = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (DriveInfo d in DriveInfo.GetDrives())
            {
                // "C:\" becomes "C:", the form the native call expects.
                string letter = d.Name.Substring(0, 2);
                var sb = new StringBuilder(260);
                // Only the first target string ends up in the builder. Drives whose lookup fails
                // are left out of the map.
                if (QueryDosDevice(letter, sb, sb.Capacity) != 0) map[sb.ToString()] = letter;
            }
            return map;
        }

        // ---------------- 8. BAM & PCA ----------------
        void BamAndPca()
        {
            // Built once per scan and used for every BAM entry.
            var devMap = DeviceMap();
            DateTime cutoff = DateTime.Now.AddDays(-14);
            int count = 0;
            // Two BAM key layouts are tried. Each one that exists is read, and each user SID below
            // it is walked.
            foreach (string basePath in new[] { @"SYSTEM\CurrentControlSet\Services\bam\State\UserSettings", @"SYSTEM\CurrentControlSet\Services\bam\UserSettings" })
            {
                RegistryKey root = null; try { root = Registry.LocalMachine.OpenSubKey(basePath); } catch { }
                if (root == null) continue;
                using (root)
                {
                    foreach (string sid in root.GetSubKeyNames())
                    {
                        RegistryKey k = null; try { k = root.OpenSubKey(sid); } catch { }
                        if (k == null) continue;
                        using (k)
                        {
                            foreach (string valName in k.GetValueNames())
                            {
                                var data = k.GetValue(valName) as byte[];
                                // Only values named with a device path and holding at least 8
                                // bytes are used. Other values under the SID key are skipped.
                                if (data == null || data.Length < 8 || !valName.StartsWith(@"\Device\")) continue;
                                DateTime t;
                                // The first 8 bytes are read as a UTC FILETIME. An out-of-range
                                // value throws and the entry is skipped.
                                try { t = DateTime.FromFileTimeUtc(BitConverter.ToInt64(data, 0)).ToLocalTime(); } catch { continue; }
                                if (t < cutoff) continue;
                                string exe = valName;
                                // Replaces the device prefix with the first matching drive letter.
                                // For example "\Device\HarddiskVolume3\x\a.exe" becomes
                                // "C:\x\a.exe" if that volume maps to C:. Unmapped paths keep the
                                // device form.
                                foreach (var kv in devMap) if (valName.StartsWith(kv.Key + @"\", StringComparison.OrdinalIgnoreCase)) { exe = kv.Value + valName.Substring(kv.Key.Length); break; }
                                count++;
                                ListAdd("bam", t.ToString("MM-dd HH:mm") + "  " + exe);
                                string hit; string sev = Match(exe, out hit);
                                // After a keyword match, a second rule applies to entries from the
                                // last 3 days: a user-folder program whose drive-letter path no
                                // longer exists is reported as run and then deleted. The check for
                                // ':' excludes paths that were never mapped to a drive letter.
                                if (sev != null) Add(sev, "bam", "Çalıştırıldı (BAM): " + Path.GetFileName(exe), exe + "  [" + hit + "]", t);
                                else if (InUserFolder(exe) && t > DateTime.Now.AddDays(-3) && exe.Length > 2 && exe[1] == ':')
                                {
                                    // yürütüldükten sonra silinmiş dosya
                                    if (!File.Exists(exe)) Add("warn", "bam", "Çalıştırılıp ardından silinen program: " + Path.GetFileName(exe), exe, t);
                                }
                            }
                        }
                    }
                }
            }
            Sys["bam"] = count;

            // The store is read from the current user's hive only, and only value names ending in
            // .exe are counted.
            int pca = 0;
            try
            {
                // No time is taken from this store, so its findings carry an empty time.
                using (RegistryKey k = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows NT\CurrentVersion\AppCompatFlags\Compatibility Assistant\Store"))
                {
                    if (k != null)
                        foreach (string name in k.GetValueNames())
                            if (name.EndsWith(".exe", StringComparison.OrdinalIgnoreCase))
                            {
                                pca++;
                                ListAdd("pcaStore", name);
                                string hit; string sev = Match(name, out hit);
                                if (sev != null) Add(sev, "pca", "Çalıştırıldı (PCA Deposu): " + Path.GetFileName(name), name + "  [" + hit + "]", null);
                            }
                }
            }
            catch { }
            Sys["pca"] = pca;
        }

        /// <summary>
        /// Rotates only ASCII letters by 13 and leaves all other characters unchanged. "abc"
        /// becomes "nop", and applying it twice returns the input.
        /// </summary>
        static string Rot13(string s)
        {
            char[] c = s.ToCharArray();
            for (int i = 0; i < c.Length; i++)
            {
                char ch = c[i];
                if (ch >= 'a' && ch <= 'z') c[i] = (char)('a' + (ch - 'a' + 13) % 26);
                else if (ch >= 'A' && ch <= 'Z') c[i] = (char)('A' + (ch - 'A' + 13) % 26);
            }
            return new string(c);
        }

        // ---------------- 9. UserAssist, MuiCache, Recent ----------------
        void UserAssistAndRecent()
        {
            // Counts UserAssist entries whose decoded name ends in .exe or .lnk, across all GUID
            // subkeys.
            int ua = 0;
            try
            {
                using (RegistryKey k = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Explorer\UserAssist"))
                {
                    if (k != null)
                        foreach (string g in k.GetSubKeyNames())
                            using (RegistryKey cnt = k.OpenSubKey(g + "\\Count"))
                            {
                                if (cnt == null) continue;
                                foreach (string vn in cnt.GetValueNames())
                                {
                                    // UserAssist value names are stored ROT13-encoded, so they are
                                    // decoded before the extension test and matching.
                                    string name = Rot13(vn);
                                    if (!name.EndsWith(".exe", StringComparison.OrdinalIgnoreCase) && !name.EndsWith(".lnk", StringComparison.OrdinalIgnoreCase)) continue;
                                    ua++;
                                    DateTime? last = null;
                                    var data = cnt.GetValue(vn) as byte[];
                                    // When the data holds at least 68 bytes, the 8 bytes at offset
                                    // 60 are read as a FILETIME. Zero or invalid values leave the
                                    // time empty.
                                    if (data != null && data.Length >= 68) { try { long ft = BitConverter.ToInt64(data, 60); if (ft > 0) last = DateTime.FromFileTimeUtc(ft).ToLocalTime(); } catch { } }
                                    ListAdd("userAssist", (last.HasValue ? last.Value.ToString("MM-dd HH:mm") + "  " : "") + name);
                                    string hit; string sev = Match(name, out hit);
                                    if (sev != null) Add(sev, "userassist", "Çalıştırıldı (UserAssist): " + Path.GetFileName(name), name + "  [" + hit + "]", last);
                                }
                            }
                }
            }
            catch { }
            Sys["userAssist"] = ua;

            // MuiCache (geçmişte çalıştırılan programlar)
            try
            {
                // MuiCache value names are program paths with a suffix, and the values are display
                // names. Both are matched together.
                using (RegistryKey k = Registry.CurrentUser.OpenSubKey(@"Software\Classes\Local Settings\Software\Microsoft\Windows\Shell\MuiCache"))
                {
                    if (k != null)
                        foreach (string name in k.GetValueNames())
                        {
                            string val = Convert.ToString(k.GetValue(name) ?? "");
                            // Only high matches are reported from this source.
                            string hit; string sev = Match(name + " " + val, out hit);
                            if (sev == "high") Add("high", "muicache", "Kayıtlı hile programı (MuiCache): " + Path.GetFileName(name), name + " (" + val + ")  [" + hit + "]", null);
                        }
                }
            }
            catch { }

            // Recent shortcuts
            string recent = Environment.GetFolderPath(Environment.SpecialFolder.Recent);
            // Shortcuts written in the last 14 days, the 200 newest at most, are listed and
            // matched by name.
            if (Directory.Exists(recent))
            {
                DateTime since = DateTime.Now.AddDays(-14);
                // The pattern already limits results to .lnk files, so the check on the next line
                // normally strips the extension.
                foreach (FileInfo fi in new DirectoryInfo(recent).GetFiles("*.lnk").Where(x => x.LastWriteTime >= since).OrderByDescending(x => x.LastWriteTime).Take(200))
                {
                    // "report.txt.lnk" becomes "report.txt", so the target's own name is what gets
                    // matched.
                    string name = fi.Name.EndsWith(".lnk", StringComparison.OrdinalIgnoreCase) ? fi.Name.Substring(0, fi.Name.Length - 4) : fi.Name;
                    ListAdd("recentFiles", fi.LastWriteTime.ToString("MM-dd HH:mm") + "  " + name);
                    string hit; string sev = Match(name, out hit);
                    if (sev != null) Add(sev, "recent", "Yakın zamanda açılan şüpheli dosya: " + name, fi.FullName + "  [" + hit + "]", fi.LastWriteTime);
                }
            }
        }

        // ---------------- 10. Geri dönüşüm & USN ----------------
        void RecycleBin()
        {
            // Only deletions from the last 7 days are considered, on fixed drives that are ready.
            DateTime cutoff = DateTime.Now.AddDays(-7);
            foreach (DriveInfo d in DriveInfo.GetDrives().Where(x => x.DriveType == DriveType.Fixed && x.IsReady))
            {
                string bin = Path.Combine(d.RootDirectory.FullName, "$Recycle.Bin");
                if (!Directory.Exists(bin)) continue;
                foreach (string f in SafeFiles(bin, "$I*", 2))
                {
                    try
                    {
                        byte[] b = File.ReadAllBytes(f);
                        if (b.Length < 28) continue;
                        // The first 8 bytes give the format version, and the 8 bytes at offset 16
                        // give the deletion time as a FILETIME.
                        long version = BitConverter.ToInt64(b, 0);
                        // This conversion can throw for out-of-range data. The catch below then
                        // skips the file.
                        DateTime t = DateTime.FromFileTimeUtc(BitConverter.ToInt64(b, 16)).ToLocalTime();
                        string orig;
                        // Version 2 stores a character count at offset 24 and the name from 28 on.
                        // The byte count is clamped, so a negative or oversized count reads
                        // between 0 and the remaining bytes.
                        if (version == 2)
                        {
                            int nameLen = BitConverter.ToInt32(b, 24);
                            int bytes = Math.Max(0, Math.Min(nameLen * 2, b.Length - 28));
                            orig = Encoding.Unicode.GetString(b, 28, bytes).TrimEnd('\0');
                        }
                        else orig = Encoding.Unicode.GetString(b, 24, Math.Max(0, Math.Min(520, b.Length - 24))).TrimEnd('\0');
                        // Checked after parsing, so an old entry still costs a full read of its
                        // small file.
                        if (t < cutoff) continue;
                        string ext = Norm(Path.GetExtension(orig));
                        // Executable-type and archive extensions are the only ones kept.
                        // Everything else is ignored without being listed.
                        bool exeLike = ext == ".exe" || ext == ".dll" || ext == ".asi" || ext == ".rpf" || ext == ".lua" || ext == ".sys";
                        bool archive = ext == ".zip" || ext == ".rar" || ext == ".7z";
                        if (!exeLike && !archive) continue;
                        ListAdd("recycleBin", t.ToString("MM-dd HH:mm") + "  " + orig);
                        string hit; string sev = Match(orig, out hit);
                        // Keyword matches keep their level. An unmatched executable-type file
                        // deleted within the last 2 days is a warning, and unmatched archives are
                        // only listed.
                        if (sev != null) Add(sev == "high" ? "high" : "warn", "deleted", "Silinen hile ile ilişkili dosya: " + Path.GetFileName(orig), orig + "  [" + hit + "]", t);
                        else if (exeLike && t > DateTime.Now.AddDays(-2)) Add("warn", "deleted", "Taramadan hemen önce silinen program/DLL: " + Path.GetFileName(orig), orig, t);
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Reads the NTFS change journal of drive C: through fsutil and looks for executable-type
        /// files that were deleted or renamed.
        /// </summary>
        void UsnJournalScan()
        {
            int count = 0;
            try
            {
                // A failed or timed-out command returns an empty string, which leaves usnData at 0
                // and ends the method early.
                string info = RunCmd("fsutil", "usn queryjournal C:", 5000);
                long usnData = 0;
                foreach (string line in info.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    int idx = line.IndexOf("0x", StringComparison.OrdinalIgnoreCase);
                    if (idx < 0) continue;
                    // Looks for the next-USN line with an English or Turkish label and takes the
                    // hex number after "0x".
                    if (line.ToLowerInvariant().Contains("next usn") || line.ToLowerInvariant().Contains("sonraki usn"))
                    {
                        // Takes the text after "0x" up to the first space. For example "Next Usn :
                        // 0x1000000" gives "1000000".
                        string hex = line.Substring(idx + 2).Trim().Split(' ')[0];
                        long.TryParse(hex, System.Globalization.NumberStyles.HexNumber, null, out usnData);
                        break;
                    }
                }
                // Without a positive next USN there is no range to read, and the count in Sys is
                // not set.
                if (usnData <= 0) return;
                // Reads roughly the last 6 MiB of journal positions. For example, a next USN of
                // 0x1000000 (16,777,216) gives a start of 0xA00000 (10,485,760). The start never
                // goes below 0.
                long start = Math.Max(0, usnData - 6L * 1024 * 1024);
                // The start is passed in uppercase hex with a "0x" prefix.
                string read = RunCmd("fsutil", "usn readjournal C: startusn=0x" + start.ToString("X"), 9000);
                string curFile = null, curReason = null;
                foreach (string line in read.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    string t = line.Trim(); string low = t.ToLowerInvariant();
                    // Records are parsed in pairs: a file-name line sets the current file, and the
                    // following reason line is evaluated against it.
                    if (low.StartsWith("file name") || low.StartsWith("dosya adı"))
                    {
                        int i = t.IndexOf(':'); if (i >= 0) curFile = t.Substring(i + 1).Trim();
                    }
                    else if (low.StartsWith("reason") || low.StartsWith("neden"))
                    {
                        curReason = t;
                        if (!string.IsNullOrEmpty(curFile))
                        {
                            string ext = Norm(Path.GetExtension(curFile));
                            bool exeLike = ext == ".exe" || ext == ".dll" || ext == ".asi" || ext == ".rpf" || ext == ".lua" || ext == ".sys" || ext == ".pf";
                            // Deletions and the old-name half of renames count. A rename is listed
                            // as "renamed", anything else as "permanently deleted".
                            bool isDelete = low.Contains("file delete") || low.Contains("rename: old name") || low.Contains("dosya silme");
                            if (exeLike && isDelete)
                            {
                                count++;
                                ListAdd("usnDeleted", curFile + "  (" + (low.Contains("rename") ? "yeniden adlandırıldı" : "kalıcı silindi") + ")");
                                string hit; string sev = Match(curFile, out hit);
                                if (sev != null) Add("high", "usn", "USN Journal: Silinen/adı değiştirilen hile dosyası: " + curFile, curReason + "  [" + hit + "]", null);
                                else if (ext == ".pf") Add("warn", "usn", "USN Journal: Prefetch dosyası silinmiş: " + curFile, "İz temizleme girişimi olabilir", null);
                            }
                        }
                        // Cleared after every reason line, so a reason without a preceding
                        // file-name line is ignored.
                        curFile = null; curReason = null;
                    }
                }
            }
            catch { }
            Sys["usnDeleted"] = count;
        }

        // ---------------- 11. Kullanıcı klasörleri / arşiv / saveinfo ----------------
        void UserFolders()
        {
            // Scans five roots in the profile by file extension and by first-level folder names.
            string profile = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            string[] roots = {
                Path.Combine(profile, "Downloads"), Environment.GetFolderPath(Environment.SpecialFolder.Desktop),
                Path.GetTempPath(), Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                Environment.GetFolderPath(Environment.SpecialFolder.Personal)
            };
            var exts = new HashSet<string>(new[] { ".exe", ".dll", ".asi", ".lua", ".zip", ".rar", ".7z", ".sys", ".rpf" });
            int seen = 0;
            foreach (string r in roots)
            {
                if (!Directory.Exists(r)) continue;
                // The roaming application data folder is searched one level only (depth 1). The
                // others also include one level of subfolders.
                int depth = Norm(r).Contains("\\roaming") ? 1 : 2;
                foreach (string f in SafeFiles(r, "*.*", depth))
                {
                    // Stops the whole module after 25,000 files across all roots, which also skips
                    // the folder-name check for the remaining roots.
                    if (++seen > 25000) return;
                    if (!exts.Contains(Norm(Path.GetExtension(f)))) continue;
                    // The directory is masked before matching, so a keyword that happens to be
                    // part of the user name does not flag every file.
                    string hit; string sev = Match(Path.GetFileName(f) + " " + Mask(Path.GetDirectoryName(f)), out hit);
                    if (sev != null) Add(sev, "file", "Hile ile ilişkili dosya bulundu: " + Path.GetFileName(f), f + "  [" + hit + "]", SafeTime(f));
                }
                // sadece 1 seviye dizinler
                foreach (string d in SafeDirs(r))
                {
                    // Only direct subfolders of each root are checked, and only high matches
                    // count.
                    string hit; string sev = Match(Path.GetFileName(d), out hit);
                    if (sev == "high") Add("high", "file", "Hile klasörü bulundu: " + Path.GetFileName(d), d + "  [" + hit + "]", SafeDirTime(d));
                }
            }
        }

        // ---------------- 12. DNS / Hosts / USB ----------------
        void DnsHostsAndUsb()
        {
            int count = 0;
            try
            {
                // Parses the output of ipconfig /displaydns line by line and takes the text after
                // the first colon as a candidate host name.
                string dns = RunCmd("ipconfig", "/displaydns", 5000);
                var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                foreach (string line in dns.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    string t = line.Trim();
                    if (!t.Contains(".")) continue;
                    // A line with no colon is used whole. Other lines, such as record headers, are
                    // filtered by the tests below.
                    int i = t.IndexOf(':'); string name = i >= 0 ? t.Substring(i + 1).Trim() : t;
                    // Keeps candidates of 4 to 120 characters with a dot and no spaces. The unique
                    // names that remain are what Sys["dnsEntries"] counts.
                    if (name.Length < 4 || name.Length > 120 || name.Contains(" ") || !name.Contains(".")) continue;
                    if (!seen.Add(name)) continue;
                    count++;
                    string low = name.ToLowerInvariant();
                    // Only names that match a cheat domain are listed, one finding per name at the
                    // first match.
                    foreach (string bad in CheatDomains)
                        if (low.Contains(bad)) { ListAdd("dnsCache", name); Add("high", "network", "DNS önbelleğinde hile sitesi kaydı: " + name, "Eşleşme: " + bad, null); break; }
                }
            }
            catch { }
            Sys["dnsEntries"] = count;

            try
            {
                string hosts = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), @"drivers\etc\hosts");
                if (File.Exists(hosts))
                    foreach (string line in File.ReadAllLines(hosts))
                    {
                        string t = line.Trim(); if (t.Length == 0 || t.StartsWith("#")) continue;
                        string low = t.ToLowerInvariant();
                        // Any active hosts line that mentions these terms counts as a blocking
                        // entry. The time is the hosts file's last write, so every line shares it.
                        if (low.Contains("jalbetro") || low.Contains("fivem") || low.Contains("cfx") || low.Contains("anticheat"))
                            Add("high", "network", "Hosts dosyasında engelleme kaydı", t, SafeTime(hosts));
                    }
            }
            catch { }

            int usb = 0;
            try
            {
                // Each subkey is one device type or class entry, so this counts device types, not
                // connections.
                using (RegistryKey k = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Enum\USBSTOR"))
                    if (k != null) foreach (string sub in k.GetSubKeyNames()) { usb++; ListAdd("usbHistory", sub); }
            }
            catch { }
            Sys["usbDevices"] = usb;
        }

        // ---------------- 13. Sürücüler & Olay günlükleri ----------------
        void DriversAndEventLogs()
        {
            // Known driver names map to "level|description". The text before the bar becomes the
            // finding's severity.
            var known = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                { "dbk64", "high|Cheat Engine kernel sürücüsü" }, { "dbk32", "high|Cheat Engine kernel sürücüsü" },
                { "iqvw64e", "warn|kdmapper tarafından suistimal edilen Intel sürücüsü (kernel hile yükleyici)" },
                { "gdrv", "warn|Kernel hile yükleyicilerinin kullandığı Gigabyte sürücüsü" },
                { "asrdrv", "warn|Kernel hile yükleyicilerinin kullandığı ASRock sürücüsü" },
                { "kprocesshacker", "warn|Process Hacker kernel sürücüsü" }, { "kprocesshacker3", "warn|Process Hacker kernel sürücüsü" },
                { "physmem", "warn|Fiziksel bellek erişim sürücüsü" }, { "winio", "warn|Fiziksel bellek erişim sürücüsü" },
                { "capcom", "warn|Capcom sürücüsü (kernel kod çalıştırma açığı)" }, { "mhyprot2", "warn|Kernel erişimi için suistimal edilen sürücü" },
                { "ene", "warn|Kernel bellek erişimi için suistimal edilen ENE sürücüsü" }, { "rtcore64", "warn|Kernel bellek erişimi için suistimal edilen RTCore sürücüsü" }
            };
            // Only running drivers are queried. An exception here is not caught in this method;
            // Run records it, and the event-log checks below are then skipped.
            using (var q = new ManagementObjectSearcher("SELECT Name, PathName, State FROM Win32_SystemDriver WHERE State='Running'"))
            {
                int c = 0;
                foreach (ManagementObject d in q.Get())
                {
                    c++;
                    string name = Convert.ToString(d["Name"] ?? ""), path = Convert.ToString(d["PathName"] ?? "");
                    string hit; string sev;
                    // Known names are checked first. An unknown driver is reported only on a high
                    // keyword match in its name or path.
                    if (known.TryGetValue(name, out string v))
                    {
                        var parts = v.Split('|');
                        // Splitting "high|..." gives the severity "high" and the description. A
                        // description without a bar would throw when its second part is read.
                        Add(parts[0], "driver", "Yüklü sürücü: " + name, parts[1] + " — " + path, null);
                    }
                    else if ((sev = Match(name + " " + path, out hit)) == "high")
                        Add("high", "driver", "Şüpheli sürücü yüklü: " + name, path + "  [" + hit + "]", null);
                }
                Sys["drivers"] = c;
            }

            // Olay günlükleri
            CheckLog("Security", 1102, "Güvenlik (Security) olay günlüğü temizlenmiş", "warn");
            CheckLog("System", 104, "Sistem (System) olay günlüğü temizlenmiş", "warn");
            CheckLog("Security", 4616, "Sistem saati/tarihi değiştirilmiş (zaman damgası manipülasyonu)", "warn");
        }

        /// <summary>
        /// Reports up to five recent events with the given ID from the given log. A failure, for
        /// example lacking rights to read the Security log, becomes an info finding instead.
        /// </summary>
        void CheckLog(string log, int id, string title, string sev)
        {
            try
            {
                // 1,209,600,000 ms is 14 days (14 × 86,400,000), so only events from the last two
                // weeks match.
                string query = "*[System[(EventID=" + id + ") and TimeCreated[timediff(@SystemTime) <= 1209600000]]]";
                using (var reader = new System.Diagnostics.Eventing.Reader.EventLogReader(new System.Diagnostics.Eventing.Reader.EventLogQuery(log, System.Diagnostics.Eventing.Reader.PathType.LogName, query)))
                {
                    System.Diagnostics.Eventing.Reader.EventRecord e; int c = 0;
                    // Each event found is disposed after use. Events in the same minute share a
                    // dedup key and collapse into one finding.
                    while (c < 5 && (e = reader.ReadEvent()) != null)
                    {
                        c++;
                        Add(sev, "trace", title, "\"" + log + "\" günlüğü (olay " + id + ")", e.TimeCreated);
                        e.Dispose();
                    }
                }
            }
            catch (Exception ex) { Add("info", "trace", log + " olay günlüğü okunamadı", ex.Message, null); }
        }

        // ------------------------------ Yardımcılar --------------------------------------

        static string RunCmd(string file, string args, int timeoutMs)
        {
            try
            {
                // Runs the tool without a window and captures its output as UTF-8. Standard error
                // is redirected but never read.
                var psi = new ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, CreateNoWindow = true, StandardOutputEncoding = Encoding.UTF8 };
                using (var p = Process.Start(psi))
                {
                    // ReadToEnd returns when the tool closes its output, so WaitForExit usually
                    // returns at once afterwards.
                    string o = p.StandardOutput.ReadToEnd();
                    p.WaitForExit(timeoutMs);
                    return o ?? "";
                }
            }
            catch { return ""; }
        }

        /// <summary>
        /// Yields files lazily, each directory's own files before its subfolders. Depth 1 covers
        /// just dir, and depth 2 adds its direct subfolders. Unreadable folders give nothing
        /// instead of throwing.
        /// </summary>
        static IEnumerable<string> SafeFiles(string dir, string pattern, int depth)
        {
            string[] f = new string[0];
            try { f = Directory.GetFiles(dir, pattern); } catch { }
            foreach (string x in f) yield return x;
            // Depth 0 or below behaves like depth 1, so recursion stops here.
            if (depth <= 1) yield break;
            string[] subs = SafeDirs(dir);
            foreach (string s in subs)
                foreach (string x in SafeFiles(s, pattern, depth - 1))
                    yield return x;
        }

        /// <summary>
        /// Returns an empty array on any error, so callers can loop over it without checks.
        /// </summary>
        static string[] SafeDirs(string dir)
        {
            try { return Directory.GetDirectories(dir); } catch { return new string[0]; }
        }

        /// <summary>
        /// Returns null when the time cannot be read. Add then stores an empty time.
        /// </summary>
        static DateTime? SafeTime(string f) { try { return File.GetLastWriteTime(f); } catch { return null; } }
        static DateTime? SafeDirTime(string d) { try { return Directory.GetLastWriteTime(d); } catch { return null; } }

        /// <summary>
        /// Builds the result object: the duration, the Sys dictionary itself, the Findings list
        /// itself and a new dictionary that points at the same list instances.
        /// </summary>
        public Dictionary<string, object> Report()
        {
            var outLists = new Dictionary<string, object>();
            foreach (var kv in Lists) outLists[kv.Key] = kv.Value;
            // durationMs falls back to 0 when Run has not finished, for example when Report is
            // called before it.
            return new Dictionary<string, object>
            {
                { "durationMs", Sys.ContainsKey("durationMs") ? Sys["durationMs"] : 0 },
                { "system", Sys },
                { "findings", Findings },
                { "lists", outLists }
            };
        }
    }
}

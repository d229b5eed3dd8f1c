/*
 * Tests the scanner in two ways. One runs the built assembly under Mono in self-test mode, with
 * HOME pointed at a temporary folder of planted suspicious files, then checks the JSON report it
 * writes. The same test signs a copy of the assembly with a self-made certificate and calls the
 * private IsSigned through reflection. The other test calls Scanner.Match directly to check how
 * matched words are ranked and when matching is skipped. An assembly attribute turns off parallel
 * test runs for the whole test assembly.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Web.Script.Serialization;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SelmeLia.Tests
{
    public class ScannerTests
    {
        /// <summary>
        /// Creates any missing parent folders first, so planted paths can be nested at any depth.
        /// </summary>
        static void Plant(string path, byte[] data) { Directory.CreateDirectory(Path.GetDirectoryName(path)); File.WriteAllBytes(path, data); }

        [Fact]
        public void SelfTestWritesReportWithPlantedFindings()
        {
            string home = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            string app = Path.Combine(home, ".local", "share", "FiveM", "FiveM.app");
            Plant(Path.Combine(app, "mods", "eulen.rpf"), new byte[100]);
            // Only the MZ signature marks this as a PE; the two marker strings are written at
            // offset 1000, separated by a null byte.
            var pe = new byte[8192]; pe[0] = (byte)'M'; pe[1] = (byte)'Z';
            Encoding.ASCII.GetBytes("kdmapper\0manualmap").CopyTo(pe, 1000);
            Plant(Path.Combine(app, "plugins", "helper.dll"), pe);
            Plant(Path.Combine(app, "logs", "CitizenFX_log_2026-12-01.log"), Encoding.UTF8.GetBytes("[init] ok\n[script] redengine loaded\n"));
            Plant(Path.Combine(home, "Downloads", "aimbot.exe"), new byte[10]);
            Directory.CreateDirectory(Path.Combine(home, "tmp"));
            string output = Path.Combine(home, "out.json");

            // The child process gets its own HOME, TMPDIR and Mono registry path, so the scan sees
            // only the planted tree.
            var psi = new ProcessStartInfo("mono", "\"" + typeof(Scanner).Assembly.Location + "\" --selftest \"" + output + "\"") { UseShellExecute = false, WorkingDirectory = home };
            psi.EnvironmentVariables["HOME"] = home;
            psi.EnvironmentVariables["TMPDIR"] = Path.Combine(home, "tmp");
            psi.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(home, "registry");
            using (var p = Process.Start(psi)) { Assert.True(p.WaitForExit(120000)); Assert.Equal(0, p.ExitCode); }

            byte[] raw = File.ReadAllBytes(output);
            // Checking that the first byte is '{' rules out a byte order mark, and the strict
            // decoder below throws on any invalid UTF-8.
            Assert.Equal((byte)'{', raw[0]);
            var report = new JavaScriptSerializer { MaxJsonLength = int.MaxValue }.Deserialize<Dictionary<string, object>>(new UTF8Encoding(false, true).GetString(raw));
            var sys = (Dictionary<string, object>)report["system"];
            Assert.Equal(14, Convert.ToInt32(sys["modules"]));
            // Of the planted files, only helper.dll starts with MZ, so exactly one PE is scanned.
            Assert.Equal(1, Convert.ToInt32(sys["peScanned"]));
            var findings = ((IEnumerable)report["findings"]).Cast<Dictionary<string, object>>().ToList();
            // Each entry holds a category and a title suffix split at '|', and every one must
            // appear as a high-severity finding.
            foreach (var want in new[] { "rpf|eulen.rpf", "pe_deep|helper.dll", "fivem_log|redengine", "file|aimbot.exe" })
            {
                string[] w = want.Split('|');
                Assert.Contains(findings, f => (string)f["sev"] == "high" && (string)f["cat"] == w[0] && ((string)f["title"]).EndsWith(w[1]));
            }
            var mods = ((IEnumerable)((Dictionary<string, object>)report["lists"])["fivemMods"]).Cast<string>();
            // The planted mod is 100 bytes, and 100 / 1024 rounds down to 0, which gives "0 KB".
            Assert.Contains(mods, m => m.StartsWith("eulen.rpf  (0 KB, "));

            // Under Mono the Windows folder is "", so IsSafe passes every path and no scan reaches
            // IsSigned. Checked directly: a PE signed with a self-made certificate counts as unsigned.
            string signedPe = Path.Combine(home, "selfsigned.exe");
            File.Copy(typeof(Scanner).Assembly.Location, signedPe);
            // Each command is split at its first space into the tool name and its arguments;
            // output is read to the end before waiting, so a full pipe cannot stall the tool.
            foreach (string cmd in new[] { "makecert -n CN=Fake -r -sv k.pvk c.cer", "cert2spc c.cer c.spc", "signcode -spc c.spc -v k.pvk selfsigned.exe" })
                using (var p = Process.Start(new ProcessStartInfo(cmd.Remove(cmd.IndexOf(' ')), cmd.Substring(cmd.IndexOf(' ') + 1)) { UseShellExecute = false, WorkingDirectory = home, RedirectStandardOutput = true }))
                { p.StandardOutput.ReadToEnd(); p.WaitForExit(); Assert.Equal(0, p.ExitCode); }
            // The self-made certificate does not chain to a trusted root, so the signature must
            // not count as valid.
            Assert.False((bool)typeof(Scanner).GetMethod("IsSigned", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { signedPe }));
            // The temporary tree is removed only when every assertion above has passed.
            Directory.Delete(home, true);
        }

        [Fact]
        public void MatchRanksHighOverWarnAndSkipsOwnNames()
        {
            string hit;
            // Matching ignores case: the capitalised path yields the lowercase word "cheat
            // engine", ranked high.
            Assert.Equal("high", Scanner.Match(@"C:\Tools\Cheat Engine 7.5\x.exe", out hit));
            Assert.Equal("cheat engine", hit);
            // "hack" counts only as a warning, even when it is found inside a longer name.
            Assert.Equal("warn", Scanner.Match("Extreme-Hack.zip", out hit));
            Assert.Equal("hack", hit);
            // Text naming the program itself, or the second exempt entry, gives no match although
            // each contains a listed word; null and empty text give null as well.
            foreach (string text in new[] { "SelmeLia aimbot.exe", "jalbetro.online/eulen", null, "" })
            {
                Assert.Null(Scanner.Match(text, out hit));
                Assert.Null(hit);
            }
        }
    }
}

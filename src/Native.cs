/*
 * Declares Windows API entry points from user32 and kernel32 for window and uptime queries, and
 * wraps wintrust's WinVerifyTrust so a caller can check a file's Authenticode signature by its
 * path.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace SelmeLia
{
    // user32 / kernel32 / wintrust çağrıları: yalnızca Windows'ta çalışır.
    internal static class Native
    {
        public delegate bool EnumWindowsProc(IntPtr hWnd, IntPtr lParam);

        [DllImport("user32.dll")] public static extern bool ReleaseCapture();
        [DllImport("user32.dll")] public static extern IntPtr SendMessage(IntPtr hWnd, int msg, int wParam, int lParam);
        [DllImport("user32.dll")] public static extern bool EnumWindows(EnumWindowsProc callback, IntPtr lParam);
        [DllImport("user32.dll", CharSet = CharSet.Unicode)] public static extern int GetWindowTextLength(IntPtr hWnd);
        /// <summary>
        /// At most maxCount characters, including the closing null, are copied into text, so the
        /// builder's capacity must be at least maxCount.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode)] public static extern int GetWindowText(IntPtr hWnd, StringBuilder text, int maxCount);
        // Windows açıldığından beri geçen milisaniye.
        [DllImport("kernel32.dll", EntryPoint = "GetTickCount64")] public static extern ulong UptimeMs();

        // WINTRUST_FILE_INFO ve WINTRUST_DATA: arayüz yok (2), dosya seçimi (1), iptal denetimi yok (0).
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        class WinTrustFileInfo { public int Size = Marshal.SizeOf(typeof(WinTrustFileInfo)); public string Path; public IntPtr File, KnownSubject; }
        /// <summary>
        /// Sequential layout means the field order must match the native WINTRUST_DATA exactly; as
        /// a class it is passed by reference.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        class WinTrustData { public int Size = Marshal.SizeOf(typeof(WinTrustData)); public IntPtr PolicyData, SipData; public int UiChoice = 2, RevocationChecks, UnionChoice = 1; public IntPtr FileInfo; public int StateAction; public IntPtr StateData, UrlReference; public int ProvFlags, UiContext; public IntPtr SignatureSettings; }
        [DllImport("wintrust.dll")] static extern int WinVerifyTrust(IntPtr hWnd, [MarshalAs(UnmanagedType.LPStruct)] Guid action, WinTrustData data);

        // Authenticode doğrulaması (WINTRUST_ACTION_GENERIC_VERIFY_V2): imza dosyayla eşleşmeli ve
        // güvenilir bir köke zincirlenmeli. 0 geçerli imza demektir.
        public static int VerifySignature(string file)
        {
            // The file-info struct goes into unmanaged memory because WinTrustData holds it only
            // as the raw pointer FileInfo.
            IntPtr info = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WinTrustFileInfo)));
            // This also marshals Path as a separate unmanaged string, which DestroyStructure in
            // the finally must free before FreeHGlobal releases the block.
            Marshal.StructureToPtr(new WinTrustFileInfo { Path = file }, info, false);
            // StateAction stays 0, so no state handle is opened that would need a second call to
            // close.
            try { return WinVerifyTrust(IntPtr.Zero, new Guid("00AAC56B-CD44-11d0-8CC2-00C04FC295EE"), new WinTrustData { FileInfo = info }); }
            finally { Marshal.DestroyStructure(info, typeof(WinTrustFileInfo)); Marshal.FreeHGlobal(info); }
        }
    }
}

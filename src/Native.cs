using System;
using System.Runtime.InteropServices;
using System.Text;

namespace SelmeLia
{
    // user32 / kernel32 çağrıları: yalnızca Windows'ta çalışır.
    internal static class Native
    {
        public delegate bool EnumWindowsProc(IntPtr hWnd, IntPtr lParam);

        [DllImport("user32.dll")] public static extern bool ReleaseCapture();
        [DllImport("user32.dll")] public static extern IntPtr SendMessage(IntPtr hWnd, int msg, int wParam, int lParam);
        [DllImport("user32.dll")] public static extern bool EnumWindows(EnumWindowsProc callback, IntPtr lParam);
        [DllImport("user32.dll", CharSet = CharSet.Unicode)] public static extern int GetWindowTextLength(IntPtr hWnd);
        [DllImport("user32.dll", CharSet = CharSet.Unicode)] public static extern int GetWindowText(IntPtr hWnd, StringBuilder text, int maxCount);
        // Windows açıldığından beri geçen milisaniye.
        [DllImport("kernel32.dll", EntryPoint = "GetTickCount64")] public static extern ulong UptimeMs();
    }
}

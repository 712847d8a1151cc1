using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace FolderPoll.Manager.Utility
{
    /// <summary>
    /// Brings windows to the user's attention.
    /// </summary>
    internal static class ApplicationHelper
    {
        private const int SwRestore = 9;
        private const uint FlashAll = 3;

        /// <summary>Restores the window and brings it to the front.</summary>
        public static void ShowWindow(IntPtr windowHandle)
        {
            // Restore first so a minimized window is back at its normal size before it is brought
            // forward.
            ShowWindowAsync(windowHandle, SwRestore);
            SetForegroundWindow(windowHandle);
        }

        /// <summary>Gets whether the foreground window belongs to this process.</summary>
        public static bool GetIsApplicationInForeground()
        {
            // With no foreground window the process id stays 0, so the result is false.
            GetWindowThreadProcessId(GetForegroundWindow(), out var processId);
            return processId == Process.GetCurrentProcess().Id;
        }

        /// <summary>Flashes the window's caption and taskbar button.</summary>
        public static void FlashWindow(Window window, uint count)
        {
            // Flashes both caption and taskbar button Count times. Timeout is left 0, which uses
            // the default cursor blink rate. The handle is zero while the window has no source
            // yet.
            var info = new FlashInfo
            {
                Size = (uint)Marshal.SizeOf(typeof(FlashInfo)),
                Window = new WindowInteropHelper(window).Handle,
                Flags = FlashAll,
                Count = count
            };
            FlashWindowEx(ref info);
        }

        /// <summary>
        /// Field order and sizes must match the native FLASHWINFO layout; Size tells the API which
        /// layout it got.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct FlashInfo
        {
            public uint Size;
            public IntPtr Window;
            public uint Flags;
            public uint Count;
            public uint Timeout;
        }

        [DllImport("user32.dll")]
        private static extern bool ShowWindowAsync(IntPtr window, int command);

        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr window);

        [DllImport("user32.dll")]
        private static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll")]
        private static extern uint GetWindowThreadProcessId(IntPtr window, out int processId);

        [DllImport("user32.dll")]
        private static extern bool FlashWindowEx(ref FlashInfo info);
    }
}

/*
 * Sets Win32 extended window style bits on WPF windows. SetWindowLongCompat picks the 32-bit
 * SetWindowLong or the 64-bit SetWindowLongPtr entry point by the process pointer size, and
 * MakeWindowNoActivate reads the current extended style, adds the no-activate bit and writes it
 * back through that wrapper.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using System.Windows;

namespace App.Notifications
{
    static class NativeWindowMethods
    {
        /// <summary>
        /// WS_EX flags for a window
        /// https://msdn.microsoft.com/ru-ru/library/windows/desktop/ff700543(v=vs.85).aspx
        /// </summary>
        [Flags]
        public enum ExtendedWindowStyles
        {
            WsExNoActivate = 0x08000000
        }

        public enum WindowLongIndex
        {
            GwlExStyle = (-20)
        }

        [DllImport("user32.dll", EntryPoint = "SetWindowLongPtr", SetLastError = true)]
        static extern IntPtr SetWindowLongPtr(IntPtr hWnd, int nIndex, IntPtr dwNewLong);

        [DllImport("user32.dll", EntryPoint = "SetWindowLong", SetLastError = true)]
        static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        [DllImport("user32.dll")]
        public static extern IntPtr GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("kernel32.dll")]
        public static extern void SetLastError(int dwErrorCode);

        public static IntPtr SetWindowLongCompat(IntPtr hWnd, int nIndex, IntPtr dwNewLong)
        {
            int error = 0;
            IntPtr result = IntPtr.Zero;

            // Win32 SetWindowLong doesn't clear error on success
            SetLastError(0);

            // A 4-byte IntPtr means a 32-bit process, so the int-based entry point is used.
            if (IntPtr.Size == 4)
            {
                // The unchecked cast keeps only the low 32 bits, so a value such as 0x08000000
                // passes unchanged and no overflow exception is raised.
                int tempResult = SetWindowLong(hWnd, nIndex, unchecked((int)dwNewLong.ToInt64()));
                error = Marshal.GetLastWin32Error();
                result = new IntPtr(tempResult);
            }
            else
            {
                result = SetWindowLongPtr(hWnd, nIndex, dwNewLong);
                error = Marshal.GetLastWin32Error();
            }

            // Returns the slot's previous value, as the Win32 setters report it.
            return result;
        }

        // this static method changes the Extended Window Style of a Window handle to NOACTIVATE
        // this ensures the window does not take the focus when it is shown or clicked
        public static void MakeWindowNoActivate(Window window)
        {
            // Handle is zero until the window has a native source, so call this after the window
            // is initialized.
            var wndHelper = new WindowInteropHelper(window);

            int exStyle = (int)NativeWindowMethods.GetWindowLong(wndHelper.Handle, (int)WindowLongIndex.GwlExStyle);
            // OR keeps the existing style bits: for example, 0x00000100 becomes 0x08000100.
            exStyle |= (int)ExtendedWindowStyles.WsExNoActivate;

            NativeWindowMethods.SetWindowLongCompat(wndHelper.Handle, (int)WindowLongIndex.GwlExStyle, new IntPtr(exStyle));
        }
    }
}

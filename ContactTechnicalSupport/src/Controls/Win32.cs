/*
 * Declares two user32 calls and a POINT struct whose sequential layout matches the native point. A
 * WPF point is converted to POINT, ClientToScreen turns it into screen coordinates, and MoveWindow
 * then places and sizes a window.
 */
using System;
using System.Runtime.InteropServices;

namespace ContactTechnicalSupport.Controls
{
    /// <summary>The user32 calls that place the map window over its WPF placement target.</summary>
    internal static class Win32
    {
        [StructLayout(LayoutKind.Sequential)]
        public struct POINT
        {
            public int X;
            public int Y;

            public POINT(System.Windows.Point point)
            {
                // The cast truncates toward zero, so a WPF point (10.7, -3.2) becomes (10, -3).
                X = (int)point.X;
                Y = (int)point.Y;
            }
        }

        [DllImport("user32.dll")]
        public static extern bool ClientToScreen(IntPtr hWnd, ref POINT lpPoint);

        [DllImport("user32.dll")]
        public static extern bool MoveWindow(IntPtr hWnd, int X, int Y, int nWidth, int nHeight, bool bRepaint);
    }
}
